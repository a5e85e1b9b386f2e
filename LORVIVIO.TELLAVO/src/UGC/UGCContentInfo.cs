using System;
using System.Xml.Linq;

namespace LORVIVIO.TELLAVO.UGC
{
    /// <summary>
    /// Represents user generated content.
    /// </summary>
    public abstract class UGCContentInfo
    {
        #region Properties
        /// <summary>
        /// A unique identifier to identify interace content
        /// </summary>
        public String UniqueIdentifier { get; private set; }

        /// <summary>
        /// Interace content name
        /// </summary>
        public String Name { get; protected set; }

        /// <summary>
        /// Interace content description
        /// </summary>
        public String Description { get; private set; }

        /// <summary>
        /// Gets the flag indicating whether the content is published.
        /// </summary>
        public Boolean IsPublished { get; private set; }

        /// <summary>
        /// The platform the content belongs to
        /// </summary>
        public TELLAVOPlatform Platform { get; private set; }

        /// <summary>
        /// The name of the user associated with the UGC (if available).
        /// </summary>
        public String UserId { get; internal set; }

        /// <summary>
        /// Average rating.
        /// </summary>
        public Single AverageRating { get; internal set; }
        #endregion // Properties

        #region Initialisation
        /// <summary>
        /// Initialises the common data that is contained under the Metadata and Ratings
        /// elements inside the Content element.
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="ns"></param>
        protected void InitialiseFromXElement(XElement elem, XNamespace ns)
        {
            // Metadata, ContentId, ContentName, PlatformId, UserId, Ratings and the Average
            // attribute are required, and a missing one throws. Description and IsPublished are
            // optional and keep their defaults (null and false) when absent.
            XElement metadataElem = elem.Element(ns + "Metadata");
            if (null == metadataElem)
            {
                throw new ArgumentNullException("Content element is missing the Metadata sub-element.");
            }

            XElement contentIdElem = metadataElem.Element(ns + "ContentId");
            if (null == contentIdElem)
            {
                throw new ArgumentNullException("Metadata element is missing the ContentId sub-element.");
            }
            this.UniqueIdentifier = contentIdElem.Value;

            XElement contentNameElem = metadataElem.Element(ns + "ContentName");
            if (null == contentNameElem)
            {
                throw new ArgumentNullException("Metadata element is missing the ContentName sub-element.");
            }
            this.Name = contentNameElem.Value;

            XElement descriptionElem = metadataElem.Element(ns + "Description");
            if (null != descriptionElem)
            {
                this.Description = descriptionElem.Value;
            }

            XElement publishedElem = metadataElem.Element(ns + "IsPublished");
            if (null != publishedElem)
            {
                // bool.Parse accepts only "True" or "False", in any case. Any other text throws.
                this.IsPublished = bool.Parse(publishedElem.Value);
            }

            XElement platformIdElem = metadataElem.Element(ns + "PlatformId");
            if (null == platformIdElem)
            {
                throw new ArgumentNullException("Metadata element is missing the PlatformId sub-element.");
            }

            // Platform is mapped from the raw id text: "1" gives Xbox360, "2" gives PS3, "3" gives
            // SocialClub and "8" gives Win. Any other value leaves Platform at its default, Unknown.
            if (platformIdElem.Value == "1")
            {
                this.Platform = TELLAVOPlatform.Xbox360;
            }
            else if (platformIdElem.Value == "2")
            {
                this.Platform = TELLAVOPlatform.PS3;
            }
            else if (platformIdElem.Value == "3")
            {
                this.Platform = TELLAVOPlatform.SocialClub;
            }
            else if (platformIdElem.Value == "8")
            {
                this.Platform = TELLAVOPlatform.Win;
            }

            XElement userIdElem = metadataElem.Element(ns + "UserId");
            if (null == userIdElem)
            {
                throw new ArgumentNullException("Metadata element is missing the UserId sub-element.");
            }
            // This holds the raw ID for now. UGCService.QueryContent later replaces it with the
            // display name when one is found.
            this.UserId = userIdElem.Value;

            XElement ratingsElem = elem.Element(ns + "Ratings");
            if (null == ratingsElem)
            {
                throw new ArgumentNullException("Content element is missing the Ratings sub-element.");
            }

            XAttribute averageRatingAttr = ratingsElem.Attribute("Average");
            if (null == averageRatingAttr)
            {
                throw new ArgumentNullException("Ratings element is missing the Average attribute.");
            }
            // float.Parse uses the current culture, so the decimal separator it expects follows
            // the machine's culture settings.
            this.AverageRating = float.Parse(averageRatingAttr.Value);
        }
        #endregion // Initialisation
    } // UGCContentInfo
} // LORVIVIO.TELLAVO.UGC
