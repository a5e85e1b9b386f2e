/*
 * Wraps the Bugstar REST service for reading and changing bugs, game asserts and time records, and
 * holds no state between calls. Most edits follow one read-modify-write path: a GET built with
 * BugstarQueryBuilder fetches the bug's XML, the method changes or adds child elements in memory,
 * and the whole bug element is PUT back to the bug's URI through RunQueryWithXmlResult. Dependency
 * and parent/child updates instead look up each bug with GetBug, serialise an update object and
 * PUT it to an endpoint outside the project path. Most methods returning bool or a nullable value
 * report failure through that value, while AddTags, RemoveTags, AddChangelists and AddTime let
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Dependencies;
using LORVIVIO.Interop.Bugstar.Hierarchy;
using LORVIVIO.Interop.Bugstar.Asserts;
using LORVIVIO.Interop.Bugstar.Organisation;
using System.Xml.Linq;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Static entry points over a BugstarConnection; every method builds its URIs from
    /// connection.RESTService and, where the path is project-scoped, the given project's Id.
    /// </summary>
    public static class BugstarHelper
    {
        #region Bug Familiarisation

        /// <summary>
        /// Fetches one bug and wraps its XML in a Bug, or returns null when anything fails;
        /// IsBugOpen, SetDependency and the id-based SetParentChild rely on this null-on-failure
        /// result.
        /// </summary>
        public static Bug GetBug(BugstarConnection connection, Project project, uint bugId)
        {            
            // Starts as null so that any exception caught below leaves null as the result.
            var bug = default(Bug);
            try
            {
                // With no Parameters set, ToQuery builds a GET to
                // "{base}/Projects/{projectId}/Bugs/{bugId}" with no query string; for project 7
                // and bug 42 the relative part is "Projects/7/Bugs/42".
                var queryBuilder = new BugstarQueryBuilder(connection.RESTService);
                queryBuilder.RelativeQuery = string.Format("{0}/{1}/{2}/{3}", "Projects", project.Id, "Bugs", bugId);

                //  Perform the query
                XDocument xmlDoc = XDocument.Load(connection.RunQuery(queryBuilder.ToQuery()));

                // Element looks only at the document's root, so the response root must be named
                // "bug"; otherwise the lookup is null and that null reaches the Bug constructor.
                XElement bugElement = xmlDoc.Element("bug");
                bug = new Bug(project, bugElement);
            }
            catch (Exception) { }
            // A failed request, a parse error and a constructor exception all give the same null,
            // so callers cannot tell them apart.
            return bug;            
        }

        /// <summary>
        /// Reads the game assert attached to a bug and reports its id through assertID, returning
        /// false rather than throwing when the lookup fails.
        /// </summary>
        public static bool GetAssertIDFromBug(BugstarConnection connection, Project project, uint bugID, out long assertID)
        {
            // The out parameter is assigned before the try so callers always get a value; on
            // failure it stays 0.
            assertID = 0;
            try
            {
                var queryBuilder = new BugstarQueryBuilder(connection.RESTService);
                // Same path as the bug fetch, with "/GameAssert" appended to address the assert
                // attached to that bug.
                queryBuilder.RelativeQuery = string.Format("{0}/{1}/{2}/{3}/GameAssert", "Projects", project.Id, "Bugs", bugID);

                //  Perform the query
                XDocument xmlDoc = XDocument.Load(connection.RunQuery(queryBuilder.ToQuery()));

                // The response root must be named "GameAssert" for this lookup to find it.
                XElement assertElement = xmlDoc.Element("GameAssert");

                GameAssert bugAssert = new GameAssert(project, assertElement);
                assertID = bugAssert.AssertId;
            }
            catch (Exception)
            {
                return false;
            }
            return true;            
        }

        /// <summary>
        /// Reports whether a bug is in any state other than the four Closed_ states listed below.
        /// </summary>
        public static bool IsBugOpen(BugstarConnection connection, Project project, uint bugId)
        {
            // GetBug returns null on any failure, so a bug that cannot be fetched is reported as
            // not open, the same as a closed bug.
            Bug bug = GetBug(connection, project, bugId);
            if (bug != null)
            {
                // Only these four closed states count as closed; any other BugState value,
                // including states added to the enum later, makes the bug count as open.
                if (bug.State != BugState.Closed_Fixed &&
                    bug.State != BugState.Closed_Duplicate &&
                    bug.State != BugState.Closed_Not_Seen &&
                    bug.State != BugState.Closed_Waived)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs a full-text search in one project and returns matching bug ids, an empty list when
        /// nothing matches, or null when the request or parsing fails.
        /// </summary>
        public static IEnumerable<uint> FindBugIdsWithText(BugstarConnection connection, Project project, string searchText, bool escapeSpecialChars = false)
        {
            try
            {
                // Built directly rather than with BugstarQueryBuilder because the search is a PUT
                // with a body; when escapeSpecialChars is true the URI ends in
                // "FulltextSearch/Ids?escape=true", otherwise it has no query string.
                Uri uri = new Uri(string.Format("{0}/{1}/{2}/{3}/{4}{5}",
                    connection.RESTService,
                    "Projects",
                    project.Id,
                    "FulltextSearch",
                    "Ids",
                    escapeSpecialChars ? "?escape=true" : string.Empty));

                // SecurityElement.Escape replaces <, >, &, " and ' with XML entities so the text
                // can sit inside the query attribute; for example a "b" becomes a &quot;b&quot;.
                string data = string.Format("<Search countOnly=\"false\" query=\"{0}\"/>", SecurityElement.Escape(searchText));
                BugstarQuery query = new BugstarQuery(uri, RequestMethod.PUT, data);

                // Expects bug elements directly under the response root; any other layout yields
                // an empty sequence and so an empty list, not null.
                var bugsElements = connection.RunQueryWithXmlResult(query).Root.Elements("bug");
                List<uint> bugIds = new List<uint>();
                foreach (var element in bugsElements)
                {
                    // A bug element with no id attribute, or an id that is not a valid uint,
                    // throws here; the catch below then discards every id already collected and
                    // the method returns null.
                    uint bugId = uint.Parse(element.Attribute("id").Value);
                    bugIds.Add(bugId);
                }

                return bugIds;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Looks up a user's numeric id by username within a project, returning null when no user
        /// matches or the lookup fails.
        /// </summary>
        public static uint? GetUserID(BugstarConnection connection, Project project, string username)
        {
            try
            {
                // The username is inserted into the query string as given, with no URL encoding
                // applied here.
                Uri uri = new Uri(string.Format("{0}/{1}/{2}/{3}/Search?username={4}",
                    connection.RESTService,
                    "Projects",
                    project.Id,
                    "Users",
                    username));

                BugstarQuery query = new BugstarQuery(uri, RequestMethod.GET);

                var userElements = connection.RunQueryWithXmlResult(query).Root.Elements("user");
                // Only the first matching user is used when the search returns several.
                XElement userElement = userElements.FirstOrDefault();

                if (userElement != null)
                {
                    // Reads the id child element, not an attribute; a missing or non-numeric id
                    // throws and is turned into null by the catch.
                    return uint.Parse(userElement.Element("id").Value);
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }            
        }

        #endregion // Bug Familiarisation

        #region Bug Modification

        /// <summary>
        /// Overwrites or appends to the text of one existing child element of a bug, then PUTs the
        /// whole modified bug element back; returns false on any failure.
        /// </summary>
        public static bool EditBugData(BugstarConnection connection,
                                       Project project,
                                       uint bugId,
                                       string field,
                                       string value,
                                       bool append)
        {
            try
            {
                var queryBuilder = new BugstarQueryBuilder(connection.RESTService);
                queryBuilder.RelativeQuery = string.Format("{0}/{1}/{2}/{3}", "Projects", project.Id, "Bugs", bugId);

                // The bug is fetched fresh on every call, so the PUT carries every other field as
                // the server returned it.
                XDocument xmlDoc = XDocument.Load(connection.RunQuery(queryBuilder.ToQuery()));

                XElement bugElement = xmlDoc.Element("bug");
                // Append concatenates text: a field holding "abc" edited with "def" and append
                // true becomes "abcdef".
                if (append)
                {
                    // Only existing fields can be edited: a missing child element makes Element
                    // return null, which throws here and makes the method return false without
                    // sending anything.
                    bugElement.Element(field).Value += value;
                }
                else
                {
                    bugElement.Element(field).Value = value;
                }

                // Unlike the fetch URI, the edit URI ends with a trailing slash, giving
                // "{base}/Projects/{projectId}/Bugs/{bugId}/".
                var editUri = new Uri(string.Format("{0}/{1}/{2}/{3}/{4}/",
                                      connection.RESTService,
                                      "Projects",
                                      project.Id,
                                      "Bugs",
                                      bugId));

                // DisableFormatting serialises the element without added indentation or line
                // breaks between elements.
                BugstarQuery editQuery = new BugstarQuery(editUri,
                                                          RequestMethod.PUT,
                                                          bugElement.ToString(SaveOptions.DisableFormatting));

                connection.RunQueryWithXmlResult(editQuery);
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// Applies a workflow action to a bug by PUTting its current XML to the bug URI with an
        /// action query parameter; returns false on any failure.
        /// </summary>
        public static bool PerformBugAction(BugstarConnection connection,
                                            Project project,
                                            uint bugId,
                                            BugAction action)
        {
            try
            {
                //  Construct a query to get the Bug
                var queryBuilder = new BugstarQueryBuilder(connection.RESTService);
                queryBuilder.RelativeQuery = string.Format("{0}/{1}/{2}/{3}", "Projects", project.Id, "Bugs", bugId);

                //  Perform the query
                XDocument xmlDoc = XDocument.Load(connection.RunQuery(queryBuilder.ToQuery()));

                XElement bugElement = xmlDoc.Element("bug");

                // The action enum is turned into its service name by ToBugstarAction and placed
                // after "?action=".
                var actionUri = new Uri(string.Format("{0}/{1}/{2}/{3}/{4}?action={5}",
                    connection.RESTService,
                    "Projects",
                    project.Id,
                    "Bugs",
                    bugId,
                    action.ToBugstarAction()));

                // This body uses the default ToString, which indents the XML, unlike the edit
                // methods that pass DisableFormatting.
                BugstarQuery actionQuery = new BugstarQuery(actionUri,
                                                            RequestMethod.PUT,
                                                            bugElement.ToString());

                connection.RunQueryWithXmlResult(actionQuery);
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// Add a comment to a bug
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="project"></param>
        /// <param name="bugId"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        public static bool AddComment(BugstarConnection connection,
                                      Project project,
                                      uint bugId,
                                      string comment)
        {
            // Fetches the bug first because the comment is sent as an extra element inside the
            // full bug XML, not through a separate endpoint.
            try
            {
                // Get the bug to append to
                var queryBuilder = new BugstarQueryBuilder(connection.RESTService);
                queryBuilder.RelativeQuery = string.Format("{0}/{1}/{2}/{3}", "Projects", project.Id, "Bugs", bugId);

                XDocument xmlDoc = XDocument.Load(connection.RunQuery(queryBuilder.ToQuery()));

                XElement bugElement = xmlDoc.Element("bug");

                // Create the new comment node
                XElement commentElement = new XElement("addcomment");
                // Setting Value stores the raw text; LINQ to XML escapes characters such as < and
                // & when the element is serialised.
                commentElement.Add(new XElement("text") { Value = comment });
                // The addcomment element is appended after the bug's existing children and exists
                // only in this request body.
                bugElement.Add(commentElement);

                var editUri = new Uri(string.Format("{0}/{1}/{2}/{3}/{4}/",
                                      connection.RESTService,
                                      "Projects",
                                      project.Id,
                                      "Bugs",
                                      bugId));

                BugstarQuery editQuery = new BugstarQuery(editUri,
                                                          RequestMethod.PUT,
                                                          bugElement.ToString(SaveOptions.DisableFormatting));

                connection.RunQueryWithXmlResult(editQuery);
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// Sets a bug's mission id and its email-suppression flag, creating either element when the
        /// bug XML lacks it, then PUTs the bug back.
        /// </summary>
        public static bool SetMission(BugstarConnection connection,
                                      Project project,
                                      uint bugId,
                                      uint missionId,
                                      bool emailNotification = false)
        {
            try
            {
                //  Construct a query to get the Bug
                var queryBuilder = new BugstarQueryBuilder(connection.RESTService);
                queryBuilder.RelativeQuery = string.Format("{0}/{1}/{2}/{3}", "Projects", project.Id, "Bugs", bugId);

                //  Perform the query
                XDocument xmlDoc = XDocument.Load(connection.RunQuery(queryBuilder.ToQuery()));

                XElement bugElement = xmlDoc.Element("bug");

                // Check/create the "mission" node
                XElement missionElement = bugElement.Element("mission");
                // Adding the element when absent lets the same code handle bugs that have never
                // had a mission.
                if (missionElement == null)
                {
                    missionElement = new XElement("mission");
                    bugElement.Add(missionElement);
                }
                // The uint is written in decimal, for example 15 becomes "15".
                missionElement.Value = missionId.ToString();

                // Check/create the "doNotEmail" node
                XElement noEmailElement = bugElement.Element("doNotEmail");
                if (noEmailElement == null)
                {
                    noEmailElement = new XElement("doNotEmail");
                    bugElement.Add(noEmailElement);
                }
                // With the default emailNotification false, !false gives "True", lowered to
                // "true", so no email is requested; passing true writes "false".
                noEmailElement.Value = (!emailNotification).ToString().ToLower();

                var editUri = new Uri(string.Format("{0}/{1}/{2}/{3}/{4}/",
                                      connection.RESTService,
                                      "Projects",
                                      project.Id,
                                      "Bugs",
                                      bugId));

                BugstarQuery editQuery = new BugstarQuery(editUri,
                                                          RequestMethod.PUT,
                                                          bugElement.ToString(SaveOptions.DisableFormatting));

                connection.RunQueryWithXmlResult(editQuery);
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// Makes every bug in blockers block every bug in dependents through the service-wide
        /// Dependency endpoint, using a finish-finish dependency; returns false on any failure.
        /// </summary>
        public static bool SetDependency(BugstarConnection connection,
                                               Project project,
                                               List<uint> dependents,
                                               List<uint> blockers,
                                               string comment,
                                               bool emailNotification = false,
                                               DependencyClosedState dependencyClosedState = DependencyClosedState.Default)
        {
            try
            {
                // The action is fixed to AddBlockers, so this method only adds relationships and
                // never removes them.
                UpdateDependencyAction actions = UpdateDependencyAction.AddBlockers;

                DependencyUpdate parentUpdate = new DependencyUpdate();
                parentUpdate.DependencyBlockageType = DependencyBlockageType.Default;
                parentUpdate.DependencyClosedState = dependencyClosedState;
                parentUpdate.DependencyType = DependencyType.FinishFinish;
                parentUpdate.EmailNotification = emailNotification;

                // Each id costs one GET through GetBug: two dependents and three blockers mean
                // five fetches before the single PUT.
                foreach (uint id in dependents)
                {
                    // GetBug returns null on failure, so a bug that cannot be fetched is added to
                    // the list as a null entry, not skipped.
                    parentUpdate.Dependents.Add(BugstarHelper.GetBug(connection, project, id));
                }
                foreach (uint id in blockers)
                {
                    parentUpdate.Blockers.Add(BugstarHelper.GetBug(connection, project, id));
                }
                parentUpdate.Comment = comment;

                // This URI is not under Projects/{id}; the project is used only to fetch the bugs
                // above.
                Uri addChildUri = new Uri(string.Format("{0}/Dependency/updateDependency?action={1}",
                    connection.RESTService,
                    UpdateDependencyUtil.ToBugString(actions)));

                // The body is whatever DependencyUpdate.Serialize produces from the bugs, comment
                // and flags set above.
                BugstarQuery addChildQuery = new BugstarQuery(addChildUri,
                                                              RequestMethod.PUT,
                                                              parentUpdate.Serialize());
                connection.RunQueryWithXmlResult(addChildQuery);
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// Sends a parent/child update for already-loaded Bug objects to the SubAsset endpoint,
        /// with the action choosing what the service does with the relationship; returns false on
        /// any failure.
        /// </summary>
        public static bool SetParentChild(BugstarConnection connection,
                                          Project project,
                                          ParentChildUpdateAction action,
                                          Bug parent,
                                          List<Bug> children,
                                          string comment,
                                          bool emailNotification = false)
        {
            try
            {
                // The children list is assigned directly, not copied into a new list.
                ParentChildUpdate parentUpdate = new ParentChildUpdate
                {
                    Children = children,
                    Comment = comment,
                    Parent = parent,
                    ParentChildUpdateAction = action,
                    EmailNotification = emailNotification
                };

                // Like the dependency endpoint, this URI sits directly under the REST service
                // root, not under a project path.
                Uri addChildUri = new Uri(string.Format("{0}/SubAsset/updateSubAsset?action={1}",
                                        connection.RESTService,
                                        ParentChildUpdateActionUtil.ToBugString(action)));

                BugstarQuery addChildQuery = new BugstarQuery(addChildUri,
                                                              RequestMethod.PUT,
                                                              parentUpdate.Serialize());
                connection.RunQueryWithXmlResult(addChildQuery);
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// Sets the parent child relationship between bugs.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="action"></param>
        /// <param name="parentId"></param>
        /// <param name="childIds"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        public static bool SetParentChild(BugstarConnection connection,
                                          Project project,
                                          ParentChildUpdateAction action,
                                          uint parentId,
                                          List<uint> childIds,
                                          string comment)
        {
            // Resolves every child id to a Bug first; failed lookups become null entries because
            // GetBug does not throw.
            List<Bug> children = new List<Bug>();
            foreach (uint childId in childIds)
            {
                children.Add(BugstarHelper.GetBug(connection, project, childId));
            }

            // The parent is fetched after the children, and emailNotification is left at its
            // default false because this overload does not take it.
            return BugstarHelper.SetParentChild(connection,
                                                project,
                                                action,
                                                BugstarHelper.GetBug(connection, project, parentId),
                                                children,
                                                comment);
        }

        /// <summary>
        /// Single-dependent shortcut over SetDependency, so it returns the same bool and shares its
        /// rules.
        /// </summary>
        public static bool AddBlockers(BugstarConnection connection,
                                       Project project,
                                       uint dependent,
                                       List<uint> blockers,
                                       string comment,
                                       bool emailNotification = false,
                                       DependencyClosedState dependencyClosedState = DependencyClosedState.Default)
        {
            // Wrapping the one dependent in a list means every blocker is linked to just that bug.
            return BugstarHelper.SetDependency(connection, project, new List<uint>() { dependent }, blockers, comment, emailNotification, dependencyClosedState);
        }

        /// <summary>
        /// Adds tags to a bug's tagList, creating the list if needed, then PUTs the bug back; with
        /// no catch, any failure reaches the caller as an exception.
        /// </summary>
        public static void AddTags(BugstarConnection connection,
                                   Project project,
                                   uint bugId,
                                   IEnumerable<string> tags,
                                   bool emailNotification = false)
        {
            // Get the bug to append to
            var queryBuilder = new BugstarQueryBuilder(connection.RESTService);
            queryBuilder.RelativeQuery = string.Format("{0}/{1}/{2}/{3}", "Projects", project.Id, "Bugs", bugId);

            XDocument xmlDoc = XDocument.Load(connection.RunQuery(queryBuilder.ToQuery()));

            XElement bugElement = xmlDoc.Element("bug");

            // Check/add the tags
            XElement tagsElement = bugElement.Element("tagList");
            // A bug that has no tagList yet gets an empty one, so the loop below always has a
            // parent to add to.
            if (tagsElement == null)
            {
                tagsElement = new XElement("tagList");
                bugElement.Add(tagsElement);
            }

            // The existing tags are read again on each pass, so duplicates within the input are
            // also skipped: existing {"a"} with tags ["a", "b", "b"] adds a single "b".
            foreach (string tag in tags)
            {
                // Only add if not already added
                if (!tagsElement.Elements("tag").Select(p => p.Value).Contains(tag))
                {
                    tagsElement.Add(new XElement("tag", tag));
                }
            }

            // Check/create the "doNotEmail" node
            XElement noEmailElement = bugElement.Element("doNotEmail");
            if (noEmailElement == null)
            {
                noEmailElement = new XElement("doNotEmail");
                bugElement.Add(noEmailElement);
            }
            // Same inversion as in SetMission: the default emailNotification false writes "true".
            noEmailElement.Value = (!emailNotification).ToString().ToLower();

            var editUri = new Uri(string.Format("{0}/{1}/{2}/{3}/{4}/",
                                  connection.RESTService,
                                  "Projects",
                                  project.Id,
                                  "Bugs",
                                  bugId));

            BugstarQuery editQuery = new BugstarQuery(editUri,
                                                      RequestMethod.PUT,
                                                      bugElement.ToString(SaveOptions.DisableFormatting));

            connection.RunQueryWithXmlResult(editQuery);
        }

        /// <summary>
        /// Removes the named tags from a bug and PUTs the bug back, letting exceptions reach the
        /// caller.
        /// </summary>
        public static void RemoveTags(BugstarConnection connection,
                                      Project project,
                                      uint bugId,
                                      IEnumerable<string> tags,
                                      bool emailNotification = false)
        {
            // Get the bug to modify
            var queryBuilder = new BugstarQueryBuilder(connection.RESTService);
            queryBuilder.RelativeQuery = string.Format("{0}/{1}/{2}/{3}", "Projects", project.Id, "Bugs", bugId);

            XDocument xmlDoc = XDocument.Load(connection.RunQuery(queryBuilder.ToQuery()));

            XElement bugElement = xmlDoc.Element("bug");

            // Check the tags
            XElement tagsElement = bugElement.Element("tagList");
            // With no tagList there is nothing to remove, so the method returns without sending a
            // request, and the doNotEmail flag is not written either.
            if (tagsElement == null)
            {
                return;
            }

            // Each pass removes only the first element whose text matches, so a tag stored twice
            // needs to be named twice to remove both copies.
            foreach (string tag in tags)
            {
                XElement currentTagElement =
                    tagsElement.Elements("tag").FirstOrDefault(p => p.Value.Equals(tag));
                // Tags that are not present are ignored.
                currentTagElement?.Remove();
            }

            // Check/create the "doNotEmail" node
            XElement noEmailElement = bugElement.Element("doNotEmail");
            if (noEmailElement == null)
            {
                noEmailElement = new XElement("doNotEmail");
                bugElement.Add(noEmailElement);
            }
            // The flag is written and the bug is sent even when none of the requested tags
            // existed.
            noEmailElement.Value = (!emailNotification).ToString().ToLower();

            var editUri = new Uri(string.Format("{0}/{1}/{2}/{3}/{4}/",
                                  connection.RESTService,
                                  "Projects",
                                  project.Id,
                                  "Bugs",
                                  bugId));

            BugstarQuery editQuery = new BugstarQuery(editUri,
                                                      RequestMethod.PUT,
                                                      bugElement.ToString(SaveOptions.DisableFormatting));

            connection.RunQueryWithXmlResult(editQuery);
        }

        /// <summary>
        /// Records changelist numbers on a bug under p4ChangeLists, skipping numbers already
        /// listed, then PUTs the bug back; exceptions reach the caller.
        /// </summary>
        public static void AddChangelists(BugstarConnection connection,
                                          Project project,
                                          uint bugId,
                                          IEnumerable<uint> changelists,
                                          bool emailNotification = false)
        {
            // Get the bug to append to
            var queryBuilder = new BugstarQueryBuilder(connection.RESTService);
            queryBuilder.RelativeQuery = string.Format("{0}/{1}/{2}/{3}", "Projects", project.Id, "Bugs", bugId);

            XDocument xmlDoc = XDocument.Load(connection.RunQuery(queryBuilder.ToQuery()));

            XElement bugElement = xmlDoc.Element("bug");

            XElement changelistElement = bugElement.Element("p4ChangeLists");
            if (changelistElement == null)
            {
                changelistElement = new XElement("p4ChangeLists");
                bugElement.Add(changelistElement);
            }

            foreach (uint changelist in changelists)
            {
                // Only add if not already added
                if (!changelistElement.Elements("p4ChangeList").Select(p => p.Value).Contains(changelist.ToString()))
                {
                    // The uint is written as its decimal text.
                    changelistElement.Add(new XElement("p4ChangeList", changelist));
                }
            }

            // Check/create the "doNotEmail" node
            XElement noEmailElement = bugElement.Element("doNotEmail");
            if (noEmailElement == null)
            {
                noEmailElement = new XElement("doNotEmail");
                bugElement.Add(noEmailElement);
            }
            noEmailElement.Value = (!emailNotification).ToString().ToLower();

            var editUri = new Uri(string.Format("{0}/{1}/{2}/{3}/{4}/",
                                  connection.RESTService,
                                  "Projects",
                                  project.Id,
                                  "Bugs",
                                  bugId));

            BugstarQuery editQuery = new BugstarQuery(editUri,
                                                      RequestMethod.PUT,
                                                      bugElement.ToString(SaveOptions.DisableFormatting));

            connection.RunQueryWithXmlResult(editQuery);
        }

        #endregion // Bug Modification

        #region Asserts
        /// <summary>
        /// Attaches a game assert, with its type, id and any secondary ids, to a bug through the
        /// bug's GameAssert URI.
        /// </summary>
        public static bool AddGameAssert(BugstarConnection connection, Project project, uint bugId, GameAssertType assertType, long assertId, IEnumerable<long> secondaryAssertIds)
        {
            try
            {
                // The address is "{base}/Projects/{projectId}/Bugs/{bugId}/GameAssert", the same
                // path GetAssertIDFromBug reads from.
                var uri = new Uri(string.Format("{0}/{1}/{2}/{3}/{4}/{5}",
                    connection.RESTService,
                    "Projects",
                    project.Id,
                    "Bugs",
                    bugId,
                    "GameAssert"));

                // This constructor builds the assert from the given values rather than from
                // service XML, ready to be serialised as the request body.
                GameAssert bugAssert = new GameAssert(project, bugId, assertType, assertId, secondaryAssertIds);
                BugstarQuery actionQuery = new BugstarQuery(uri, RequestMethod.PUT, bugAssert.Serialize().ToString(SaveOptions.DisableFormatting));

                connection.RunQueryWithXmlResult(actionQuery);
                return true;
            }
            catch (BugstarException)
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches one game assert by type and id, returning null only when the request fails with
        /// a BugstarException.
        /// </summary>
        public static GameAssert GetGameAssertByID(BugstarConnection connection, Project project, long assertId, GameAssertType assertType = GameAssertType.Runtime)
        {
            try
            {
                // The assert type goes into the path by its enum name, so the default gives
                // "{base}/Projects/{projectId}/GameAsserts/Runtime/{assertId}".
                var uri = new Uri(string.Format("{0}/{1}/{2}/{3}/{4}/{5}",
                    connection.RESTService,
                    "Projects",
                    project.Id,
                    "GameAsserts",
                    assertType.ToString(),
                    assertId));

                BugstarQuery query = new BugstarQuery(uri, RequestMethod.GET);

                // The whole response root is handed to GameAssert, with no check of its element
                // name.
                XElement assertElement = connection.RunQueryWithXmlResult(query).Root;

                return new GameAssert(project, assertElement);
            }
            catch (BugstarException)
            {
                return null;
            }
        }
        #endregion

        #region Time

        /// <summary>
        /// Logs time against a bug by PUTting a serialised time record to the bug's BugTimeRecord
        /// URI; there is no catch, so failures reach the caller, and nothing is returned.
        /// </summary>
        public static void AddTime(BugstarConnection connection, Project project, uint bugId, uint timeInMinutes, TimeType timeType, string comment, uint? attributeTimeToId, uint? attachemntId = null)
        {
            var uri = new Uri(string.Format("{0}/{1}/{2}/{3}/{4}/{5}",
                connection.RESTService,
                "Projects",
                project.Id,
                "Bugs",
                bugId,
                "BugTimeRecord"));

            // The department is always Development, and the optional attribution and attachment
            // ids are passed through as given, null included.
            var bugTimeRecord = new BugTimeRecordCreator(bugId, timeInMinutes, timeType, comment, attributeTimeToId, attachemntId, DepartmentTimeType.Development);
            var bugTimeRecordXml = bugTimeRecord.Serialize().ToString(SaveOptions.DisableFormatting);

            BugstarQuery actionQuery = new BugstarQuery(uri, RequestMethod.PUT, bugTimeRecordXml);

            connection.RunQueryWithXmlResult(actionQuery);
        }
        #endregion
    }
} // LORVIVIO.Interop.Bugstar namespace
