/*
 * Holds one comment on a bug: its text, creation time and creator, built either from a server XML
 * comment element or from plain text for a new comment. The XML constructor stores the project and
 * then fills the fields through Deserialise, which leaves any absent or unparseable element at its
 * default value. The creator is kept only as a numeric id and is turned into an Actor through
 * ActorFactory when Creator is first read. Serialise writes that id back, not the resolved actor.
 */
namespace LORVIVIO.Interop.Bugstar
{
    using System;
    using System.Xml.Linq;
    using LORVIVIO.Base.Net;
    using LORVIVIO.Interop.Bugstar.Organisation;

    /// <summary>
    /// Bug comment managed class.
    /// </summary>
    public class BugComment
    {
        private DateTime m_createdAt;
        private Actor m_creator;
        /// <summary>
        /// Creator id as read from XML; zero means no creator, so Creator returns null without a
        /// lookup. The text constructor never sets it, so a new comment serialises its creator as
        /// 0.
        /// </summary>
        private uint m_creatorId;

        public Project Project { get; protected set; }
        public String Text { get; private set; }
        public DateTime CreatedAt
        {
            get { return this.m_createdAt; } 
            private set { this.m_createdAt = value; }
        }
        public Actor Creator
        {
            get
            {
                // Once a non-null actor is cached, later reads reuse it; if the lookup gives null,
                // the next read tries again because the cached field is still null.
                if (this.m_creator == null && this.m_creatorId != 0)
                {
                    this.m_creator = ActorFactory.CreateActorById(Project, this.m_creatorId);                 
                }
                return this.m_creator;
            }
        }

        /// <summary>
        /// Constructor; from an XElement.
        /// </summary>
        public BugComment(Project project, XElement xmlCommentElem)
        {
            Project = project;
            Deserialise(xmlCommentElem);
        }

        /// <summary>
        /// Constructor; from a bug comment string.
        /// </summary>
        internal BugComment(Project project, String text)
        {
            this.Project = project;
            // A new comment is stamped with the current UTC time, while a comment read from XML
            // keeps whatever time its createdAt element held.
            this.CreatedAt = DateTime.UtcNow;
            this.Text = text;
        }

        public XElement Serialise()
        {
            XElement xmlElem = new XElement("comment",
                new XElement("text", this.Text),
                new XElement("creator", this.m_creatorId),
                new XElement("createdAt", this.CreatedAt.ToString())
            );
            return (xmlElem);
        }

        /// <summary>
        /// Private XElement deserialisation method.
        /// </summary>
        private void Deserialise(XElement xmlCommentElem)
        {
            XElement text_n = xmlCommentElem.Element("text");
            if (null != text_n)
                this.Text = text_n.Value;

            XElement creator_n = xmlCommentElem.Element("creator");
            if (null != creator_n)
                UInt32.TryParse(creator_n.Value, out this.m_creatorId);

            XElement createdAt_n = xmlCommentElem.Element("createdAt");
            if (null != createdAt_n)
                DateTime.TryParse(createdAt_n.Value, out this.m_createdAt);
        }

    } // BugComment
}
