/*
 * Holds the game asserts of one bug in a project. The REST query is built on the project's query.
 * Deserialise turns each GameAssert child element into a GameAssert that shares the same project.
 * Serialize turns them back into a single GameAsserts element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar.Asserts
{
    public class GameAsserts : BugstarObject
    {
        public IEnumerable<GameAssert> ChildGameAssert { get; protected set; }

        public Project Project { get; protected set; }
       
        public GameAsserts(Project project)
            :base(project.Connection)
        {
            this.Project = project;
        }

        public GameAsserts(Project project, XElement xmlElement)
            :this(project)
        {
            // Runs after the chained constructor has set Project, because each GameAssert built
            // from the XML is given this.Project.
            this.Deserialise(xmlElement);
        }
        
        public override IRestQuery Query
        {
            get
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Project.Query);
                // With an Id of 42 this gives "/Bugs/42/GameAsserts/", which is appended to the
                // project's query.
                qb.RelativeQuery = String.Format("/{0}/{1}/{2}/", Common.Commands.BugstarBugs, Id, Common.Commands.BugstarGameAsserts);
                return (qb.ToQuery());
            }
        }

        public XElement Serialize()
        {
            XElement xmlGameAsserts = new XElement(Common.Commands.BugstarGameAsserts,
                from asserts in this.ChildGameAssert select asserts.Serialize()
            );
            return (xmlGameAsserts);
        }

        protected override void Deserialise(XElement node)
        {
            IEnumerable<XElement> assertElements = node.Elements(Common.Commands.BugstarGameAssert);
            if (null != assertElements)
            {
                // The LINQ query is deferred, so every enumeration builds new GameAssert objects
                // from the retained XML elements.
                this.ChildGameAssert =
                 from assertElem in assertElements
                 select (new GameAssert(this.Project, assertElem));
            }
        }
    }
} // LORVIVIO.Interop.Bugstar.Asserts namespace
