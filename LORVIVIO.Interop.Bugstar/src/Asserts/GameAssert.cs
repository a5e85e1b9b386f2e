using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar.Asserts
{
    /// <summary>
    /// 
    /// </summary>
    public class GameAssert : BugstarObject
    {
        #region Properties

        /// <summary>
        /// The <see cref="GameAssertType"/> describing this assert object
        /// </summary>
        public GameAssertType AssertType { get; protected set; }

        /// <summary>
        /// The asser id refering to the type of assert this is
        /// </summary>
        public long AssertId { get; protected set; }

        /// <summary>
        /// An optional set of secondary assert ids that may also match this assert
        /// </summary>
        public IEnumerable<long> SecondaryAssertId { get; protected set; }

        /// <summary>
        /// The bugstar project this assert belongs to
        /// </summary>
        public Project Project { get; protected set; }

        /// <summary>
        /// Returns a query ready to be passed to the server that returns an xml description of this assert
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                BugstarQueryBuilder qb = new BugstarQueryBuilder(Project.Query);
                // Example: type Runtime with AssertId 123 gives "GameAsserts/Runtime/123" under
                // the project query.
                qb.RelativeQuery = String.Format("{0}/{1}/{2}", "GameAsserts", AssertType.ToString(), AssertId);
                return (qb.ToQuery());
            }
        }
        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        public GameAssert(Project project)
            : base(project.Connection)
        {
            this.Project = project;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="project"></param>
        /// <param name="bugId"></param>
        /// <param name="assertType"></param>
        /// <param name="assertId"></param>
        /// <param name="secondaryAssertId"></param>
        public GameAssert(Project project, UInt32 bugId, GameAssertType assertType, long assertId, IEnumerable<long> secondaryAssertId)
            : this(project)
        {
            // Id holds the bug id, written back out as the bugId attribute.
            this.Id = bugId;
            this.AssertType = assertType;
            this.AssertId = assertId;
            // The sequence is stored as given and enumerated by Serialize. The project-only
            // constructor leaves it null, and Serialize then writes no secondary ids.
            this.SecondaryAssertId = secondaryAssertId;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlElement"></param>
        public GameAssert(Project project, XElement xmlElement)
            : this(project)
        {
            this.Deserialise(xmlElement);
        }
        #endregion // Constructor(s)

        #region Public Methods

        /// <summary>
        /// Serialise this object into a xml xelement.
        /// </summary>
        /// <returns>XElement object containing serialised object data.</returns>
        public XElement Serialize()
        {
            // The type is written as its numeric value, matching how Deserialise reads typeId.
            XElement gameAssertElem = new XElement("GameAssert",
                new XAttribute("bugId", this.Id),
                new XElement("typeId", (int)this.AssertType),
                new XElement("assertId", this.AssertId));

            if (this.SecondaryAssertId != null)
                gameAssertElem.Add(this.SecondaryAssertId.Select(aid => new XElement("secondaryId", aid)));

            return (gameAssertElem);
        }

        #endregion // Public Methods

        #region BugstarObject Virtual Method Overrides

        /// <summary>
        /// 
        /// </summary>
        /// <param name="node"></param>
        protected override void Deserialise(XElement node)
        {
            // The base Deserialise is not called, so Id comes only from bugId; a missing or
            // non-numeric attribute leaves Id unchanged.
            XAttribute bugIdAttr = node.Attribute("bugId");
            if (bugIdAttr != null)
            {
                UInt32 bugId;
                if (uint.TryParse(bugIdAttr.Value, out bugId))
                    Id = bugId;
            }

            XElement assertTypeElem = node.Element("typeId");
            // typeId must be numeric, or Int32.Parse throws FormatException. Numbers with no named
            // member are still accepted, and a missing element gives Runtime.
            if (assertTypeElem != null)
                this.AssertType = (GameAssertType)Enum.ToObject(typeof(GameAssertType), Int32.Parse(assertTypeElem.Value));
            else
                this.AssertType = GameAssertType.Runtime;

            XElement assertIdElem = node.Element("assertId");
            if (assertIdElem != null)
            {
                long assertId;
                if (long.TryParse(assertIdElem.Value, out assertId))
                    this.AssertId = assertId;
            }

            IEnumerable<XElement> secondaryAssertIdElems = node.Elements("secondaryId");
            if (secondaryAssertIdElems != null)
            {
                // Non-numeric secondary ids are dropped; with no secondaryId elements the result
                // is an empty list.
                ICollection<long> secondaryAssertId = new List<Int64>();
                foreach (var secondaryAssertIdElem in secondaryAssertIdElems)
                {
                    long value;
                    if (long.TryParse(secondaryAssertIdElem.Value, out value))
                        secondaryAssertId.Add(value);
                }
                this.SecondaryAssertId = secondaryAssertId;
            }
        }
        #endregion // BugstarObject Methods

    } // GameAssert
} // LORVIVIO.Interop.Bugstar.Asserts namespace
