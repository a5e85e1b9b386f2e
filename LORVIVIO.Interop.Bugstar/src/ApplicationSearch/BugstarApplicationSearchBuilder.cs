/*
 * Builds an XML search-criteria tree for a Bugstar application search and writes it to a temporary
 * file. Each constructor seeds a root AND collection with a project comparison and prepares a
 * separate main collection whose AND/OR operator the caller chooses. The AddComparison overloads
 * then append comparisons to that main collection or to a given parent element. Export attaches
 * the main collection under the root and saves the document. Private switch helpers turn the enums
 * from the settings file into the string tokens written into attributes, so the project filter is
 * always ANDed with whatever the caller adds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using static LORVIVIO.Interop.Bugstar.ApplicationSearch.BugstarApplicationSearchSettings;

namespace LORVIVIO.Interop.Bugstar.ApplicationSearch
{
    /// <summary>
    /// The expected order is construction, then any number of AddComparison calls, then Export;
    /// additions made after Export change the in-memory tree but not the file already written.
    /// </summary>
    public class BugstarApplicationSearchBuilder
    {
        // The root element of the XML document.
        private XElement _rootElement;

        // The collection of all the search params to be combined together.
        private XElement _collectionElement;

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="searchName"></param>
        /// <param name="projectParameter"></param>
        /// <param name="mainCollectionOperation"></param>
        public BugstarApplicationSearchBuilder(string searchName,
                                               ProjectDefaults projectParameter = ProjectDefaults.CurrentProject,
                                               CollectionOperationType mainCollectionOperation = CollectionOperationType.AllOfThese)
        {
            // BuildDocumentBase must run first because it creates _rootElement and
            // _collectionElement, which are null until then, so appending the project comparison
            // before it would throw NullReferenceException.
            BuildDocumentBase(mainCollectionOperation);
            this.SearchName = searchName;

            // A project default is written as a parameter-typed value, e.g. CurrentProject gives
            // <value type="parameter" value="thisProject"/>.
            var valueElement = new XElement(ElementName.Value,
                                 new XAttribute(AttributeName.Type, BugstarApplicationSearchSettings.ValueType.Parameter),
                                 new XAttribute(AttributeName.Value, GetProjectSearchParameterFromProjectType(projectParameter)));

            // The project filter always uses IN, whatever main collection operator was passed in.
            var comparisonElement = new XElement(ElementName.Comparison,
                                                 new XAttribute(AttributeName.Operation, ComparisonOperation.InList),
                                                 new XAttribute(AttributeName.Field, SearchField.Project));
            comparisonElement.Add(valueElement);
            // Goes directly under the root rather than into _collectionElement, so it stays ANDed
            // with the caller's criteria even when the main collection is OR.
            _rootElement.Add(comparisonElement);
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="searchName"></param>
        /// <param name="projectIds"></param>
        /// <param name="mainCollectionOperation"></param>
        public BugstarApplicationSearchBuilder(string searchName,
                                               IList<uint> projectIds,
                                               CollectionOperationType mainCollectionOperation = CollectionOperationType.AllOfThese)
        {
            // Unlike the other constructor, projects are given as explicit IDs, so the comparison
            // holds int values instead of a parameter macro.
            BuildDocumentBase(mainCollectionOperation);
            this.SearchName = searchName;

            var comparisonElement = new XElement(ElementName.Comparison,
                                                 new XAttribute(AttributeName.Operation, ComparisonOperation.InList),
                                                 new XAttribute(AttributeName.Field, SearchField.Project));

            // Each ID becomes its own integer-typed value under one IN comparison, e.g. IDs [3, 8]
            // yield two value children with value="3" and value="8"; an empty list leaves the
            // comparison with no values, and a null list throws in the foreach.
            foreach (var project in projectIds)
            {
                var valueElement = new XElement(ElementName.Value,
                                                new XAttribute(AttributeName.Type, BugstarApplicationSearchSettings.ValueType.Integer),
                                                new XAttribute(AttributeName.Value, project));
                comparisonElement.Add(valueElement);
            }

            // Placed under the root as in the other constructor, keeping the project filter
            // outside the caller's main collection.
            _rootElement.Add(comparisonElement);
        }

        /// <summary>
        /// Gets the name of the search.
        /// </summary>
        public string SearchName { get; }

        /// <summary>
        /// Gets the path of the file the criteria are written to.
        /// </summary>
        private string CriteriaFileName
        {
            // The path is fixed inside the user's temp folder, so every builder and every Export
            // call writes to the same file.
            get { return string.Join(@"\", Path.GetTempPath(), "bugstarCriteria.txt"); }
        }

        /// <summary>
        /// Saves the xml document to a file ready to be sent as part of an application search.
        /// </summary>
        /// <returns>The path of the saved file.</returns>
        public string Export()
        {
            // The main collection is attached only here, so it becomes the root's second child
            // after the project comparison, and it carries everything added by the AddComparison
            // calls so far.
            _rootElement.Add(_collectionElement);
            XDocument doc = new XDocument();
            doc.Add(_rootElement);

            // XDocument.Save overwrites any existing file at that path, and the same path string
            // is returned for the caller to pass on.
            doc.Save(CriteriaFileName);
            return CriteriaFileName;
        }

        /// <summary>
        /// Adds a new comparison to the xml document.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="searchBy"></param>
        /// <param name="operationType"></param>
        /// <param name="searchParams"></param>
        /// <param name="parentCollection"></param>
        public void AddComparison<T>(SearchFieldType searchBy, ComparisonOperationType operationType, IList<T> searchParams,
                                     XElement parentCollection = null)
        {
            // Equal only supports a single param, so if we supply several params create
            // a collection of any of these, then add each param manually
            if (operationType == ComparisonOperationType.Equal && searchParams.Count > 1)
            {
                // The OR group goes under parentCollection if one is given, otherwise under the
                // main collection; e.g. BugId with Equal and [5, 7] becomes an OR collection
                // holding two = comparisons on field id with values 5 and 7.
                var collection = AddCollection(CollectionOperationType.AnyOfThese, parentCollection);
                foreach (var param in searchParams)
                {
                    // The single-value overload never splits further, so the expansion stops after
                    // one level.
                    AddComparison<T>(searchBy, operationType, param, collection);
                }
                // Returning here stops a combined multi-value = comparison from also being emitted
                // below.
                return;
            }

            // Build the search criteria.
            var comparisonElement = new XElement(ElementName.Comparison,
                                                 new XAttribute(AttributeName.Operation, GetComparisonOperationFromType(operationType)),
                                                 new XAttribute(AttributeName.Field, GetFieldNameFromFieldType(searchBy)));
            // Reached for any operation other than Equal, or for an Equal list of zero or one
            // items; each item becomes one value child, and an empty list yields a comparison with
            // no values.
            foreach (var param in searchParams)
            {
                // The value type depends only on the field: Status gives parameter and every other
                // field gives int, so a CurrentOwner list is written as integers.
                var valueElement = new XElement(ElementName.Value,
                                                new XAttribute(AttributeName.Type, GetParamTypeFromFieldTypeAndComparisonOperator(searchBy)),
                                                new XAttribute(AttributeName.Value, param));
                comparisonElement.Add(valueElement);
            }

            // Add the element to the current collection.
            if (parentCollection != null)
            {
                // parentCollection can be any XElement; nothing checks that it is a collection or
                // that it belongs to this builder's tree.
                parentCollection.Add(comparisonElement);
            }
            else
            {
                // Without a parent, the comparison joins the main collection, whose AND/OR
                // operator was fixed at construction.
                _collectionElement.Add(comparisonElement);
            }
        }

        /// <summary>
        /// Adds a new comparison to the xml document.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="searchBy"></param>
        /// <param name="operationType"></param>
        /// <param name="searchParam"></param>
        /// <param name="parentCollection"></param>
        public void AddComparison<T>(SearchFieldType searchBy, ComparisonOperationType operationType, T searchParam,
                                     XElement parentCollection = null)
        {
            // Build the search criteria.
            var comparisonElement = new XElement(ElementName.Comparison,
                                                 new XAttribute(AttributeName.Operation, GetComparisonOperationFromType(operationType)),
                                                 new XAttribute(AttributeName.Field, GetFieldNameFromFieldType(searchBy)));

            // XAttribute stores searchParam in its string form; T is unconstrained, so the type
            // attribute still comes from searchBy and not from T.
            var valueElement = new XElement(ElementName.Value,
                                            new XAttribute(AttributeName.Type, GetParamTypeFromFieldTypeAndComparisonOperator(searchBy)),
                                            new XAttribute(AttributeName.Value, searchParam));
            comparisonElement.Add(valueElement);

            // Add the element to the current collection.
            if (parentCollection != null)
            {
                parentCollection.Add(comparisonElement);
            }
            else
            {
                _collectionElement.Add(comparisonElement);
            }
        }

        /// <summary>
        /// Adds a new comparison-type element to the xml document.
        /// </summary>
        /// <param name="searchBy"></param>
        /// <param name="operationType"></param>
        /// <param name="parentCollection"></param>
        public void AddComparison(SearchFieldType searchBy, ComparisonOperationType operationType,
                                  XElement parentCollection = null)
        {
            // Build the search criteria.
            var comparisonElement = new XElement(ElementName.Comparison,
                                                 new XAttribute(AttributeName.Operation, GetComparisonOperationFromType(operationType)),
                                                 new XAttribute(AttributeName.Field, GetFieldNameFromFieldType(searchBy)));

            // Add the element to the current collection.
            if (parentCollection != null)
            {
                // This overload emits a comparison with no value children, e.g. Status with Set
                // gives op="IS SET" field="Task_Status".
                parentCollection.Add(comparisonElement);
            }
            else
            {
                _collectionElement.Add(comparisonElement);
            }
        }

        /// <summary>
        /// Overload for the task status comparison which only has a predefined set of macros to use.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="parentCollection"></param>
        public void AddComparison(TaskStatusTypes status, XElement parentCollection = null)
        {
            // Always uses IN on Task_Status with one parameter-typed value, e.g. Closed gives
            // value="closedStates"; unlike the generic overloads, the caller cannot choose the
            // operation here.
            var comparisonElement = new XElement(ElementName.Comparison,
                                                 new XAttribute(AttributeName.Operation, ComparisonOperation.InList),
                                                 new XAttribute(AttributeName.Field, SearchField.Status));

            var valueElement = new XElement(ElementName.Value,
                                            new XAttribute(AttributeName.Type, BugstarApplicationSearchSettings.ValueType.Parameter),
                                            new XAttribute(AttributeName.Value, GetStatusFromGenericStatusType(status)));
            comparisonElement.Add(valueElement);

            // Add the element to the current collection.
            if (parentCollection != null)
            {
                parentCollection.Add(comparisonElement);
            }
            else
            {
                _collectionElement.Add(comparisonElement);
            }
        }

        /// <summary>
        /// Adds a new collection element to the provided parent element.
        /// </summary>
        /// <param name="operationType"></param>
        /// <param name="parentCollection"></param>
        /// <returns></returns>
        private XElement AddCollection(CollectionOperationType operationType, XElement parentCollection = null)
        {
            // The only caller is the Equal split in AddComparison, which always passes AnyOfThese,
            // so the nested collections this builder creates are OR groups.
            var updatedCollectionElement = new XElement(ElementName.Collection,
                                                        new XAttribute(AttributeName.Operation, GetCollectionOperationFromType(operationType)));
            if (parentCollection != null)
            {
                parentCollection.Add(updatedCollectionElement);
            }
            else
            {
                _collectionElement.Add(updatedCollectionElement);
            }
            // The new group is returned so the caller can attach its children to it.
            return updatedCollectionElement;
        }

        /// <summary>
        /// Constructs the bare bones of the XML document.
        /// </summary>
        private void BuildDocumentBase(CollectionOperationType mainCollectionOperation = CollectionOperationType.AllOfThese)
        {
            // Both elements use the Collection element name; the main collection's op comes from
            // the caller, while the root's op is fixed to AND.
            _collectionElement = new XElement(ElementName.Collection,
                                              new XAttribute(AttributeName.Operation, GetCollectionOperationFromType(mainCollectionOperation)));

            // Create the root element; the main collection is added to it on export.
            _rootElement = new XElement(ElementName.Collection,
                                        new XAttribute(AttributeName.Operation, CollectionOperation.And));
        }

        /// <summary>
        /// Maps each ProjectDefaults member to its parameter macro; an undefined value, such as a
        /// cast integer, throws ArgumentOutOfRangeException, as in every helper below.
        /// </summary>
        private string GetProjectSearchParameterFromProjectType(ProjectDefaults type)
        {
            switch (type)
            {
                case ProjectDefaults.CurrentProject:
                    return ProjectParameter.CurrentProject;

                case ProjectDefaults.AllActiveProjects:
                    return ProjectParameter.AllActiveProjects;

                case ProjectDefaults.AllProjects:
                    return ProjectParameter.AllProjects;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// AllOfThese maps to AND and AnyOfThese maps to OR.
        /// </summary>
        private string GetCollectionOperationFromType(CollectionOperationType type)
        {
            switch (type)
            {
                case CollectionOperationType.AllOfThese:
                    return CollectionOperation.And;

                case CollectionOperationType.AnyOfThese:
                    return CollectionOperation.Or;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Each enum member maps one-to-one to the ComparisonOperation token of the same name.
        /// </summary>
        private string GetComparisonOperationFromType(ComparisonOperationType type)
        {
            switch (type)
            {
                case ComparisonOperationType.Equal:
                    return ComparisonOperation.Equal;

                case ComparisonOperationType.InList:
                    return ComparisonOperation.InList;

                case ComparisonOperationType.NotInList:
                    return ComparisonOperation.NotInList;

                case ComparisonOperationType.Set:
                    return ComparisonOperation.Set;

                case ComparisonOperationType.NotSet:
                    return ComparisonOperation.NotSet;

                case ComparisonOperationType.InGlobalDepartment:
                    return ComparisonOperation.InGlobalDepartment;

                case ComparisonOperationType.InDepartment:
                    return ComparisonOperation.InDepartment;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Chooses the value type from the field alone; adding a SearchFieldType member without a
        /// case here makes every value-bearing comparison on that field throw.
        /// </summary>
        private string GetParamTypeFromFieldTypeAndComparisonOperator(SearchFieldType fieldType)
        {
            switch (fieldType)
            {
                case SearchFieldType.Project:
                case SearchFieldType.BugId:
                case SearchFieldType.Mission:
                case SearchFieldType.MissionOwner:
                case SearchFieldType.MissionChapter:
                case SearchFieldType.CurrentOwner:
                    return BugstarApplicationSearchSettings.ValueType.Integer;

                case SearchFieldType.Status:
                    return BugstarApplicationSearchSettings.ValueType.Parameter;

                default:
                    throw new ArgumentOutOfRangeException(nameof(fieldType), fieldType, null);
            }
        }

        /// <summary>
        /// Used only by the TaskStatusTypes overload; each status maps to exactly one
        /// StatusParameter macro.
        /// </summary>
        private string GetStatusFromGenericStatusType(TaskStatusTypes statusType)
        {
            switch (statusType)
            {
                case TaskStatusTypes.Open:
                    return StatusParameter.Open;

                case TaskStatusTypes.OpenBlockedOrPlanned:
                    return StatusParameter.OpenBlockedOrPlanned;

                case TaskStatusTypes.Closed:
                    return StatusParameter.Closed;

                case TaskStatusTypes.AwaitingReview:
                    return StatusParameter.AwaitingReview;

                case TaskStatusTypes.AwaitingTest:
                    return StatusParameter.AwaitingTest;

                case TaskStatusTypes.Planned:
                    return StatusParameter.Planned;

                case TaskStatusTypes.NotClosed:
                    return StatusParameter.NotClosed;

                case TaskStatusTypes.BlockedOrOnHold:
                    return StatusParameter.BlockedOrOnHold;

                default:
                    throw new ArgumentOutOfRangeException(nameof(statusType), statusType, null);
            }
        }

        /// <summary>
        /// Must stay in step with the value-type switch above, since both switch on SearchFieldType
        /// and each throws for any member it does not list.
        /// </summary>
        private string GetFieldNameFromFieldType(SearchFieldType fieldType)
        {
            switch (fieldType)
            {
                case SearchFieldType.Project:
                    return SearchField.Project;

                case SearchFieldType.BugId:
                    return SearchField.BugId;

                case SearchFieldType.Mission:
                    return SearchField.Mission;

                case SearchFieldType.MissionOwner:
                    return SearchField.MissionOwner;

                case SearchFieldType.MissionChapter:
                    return SearchField.MissionChapter;

                case SearchFieldType.CurrentOwner:
                    return SearchField.CurrentOwner;

                case SearchFieldType.Status:
                    return SearchField.Status;

                default:
                    throw new ArgumentOutOfRangeException(nameof(fieldType), fieldType, null);
            }
        }
    }
}
