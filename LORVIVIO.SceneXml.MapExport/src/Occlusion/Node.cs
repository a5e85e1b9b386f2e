/*
 * Builds a binary tree over occlusion models, balanced by their summed data size, and writes the
 * models of a node into XML. A node starts as a leaf that owns a model list. Split hands that list
 * to two new child nodes, clears its own list and recurses, so a node holds models or children but
 * not both. GetLeafNodesRecursive then gathers the leaves. WorldBoundingBox and
 * AddOcclusionModelsToXmlDocument read the model list, so they need a leaf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml.MapExport.Occlusion
{
    public class Node
    {
        #region Members
        /// <summary>
        /// Holds this node's models while it is a leaf. Split sets it to null once the models move
        /// to the children.
        /// </summary>
        private List<Model> models_;
        /// <summary>
        /// Stays null until Split turns the node into an inner node, and then always holds exactly
        /// two children.
        /// </summary>
        private List<Node> childNodes_;

        #endregion

        #region Public Methods
        public Node( IEnumerable<Model> models )
        {
            models_ = new List<Model>( models );
            childNodes_ = null;
        }

        /// <summary>
        /// Sums the data size's from all the models in the node.
        /// </summary>
        public int DataSize
        {
            get { return models_.Sum( model => model.DataSize ); }
        }

        public BoundingBox3f WorldBoundingBox
        {
            get
            {
                // Inner nodes give null here. A leaf's box is grown to cover the world bounds of
                // each of its models.
                if ( IsLeaf )
                {
                    BoundingBox3f boundingBox = new BoundingBox3f();
                    foreach ( Model model in models_ )
                    {
                        boundingBox.Expand( model.WorldBoundingBox );
                    }
                    return boundingBox;
                }
                return null;
            }
        }

        public void AddOcclusionModelsToXmlDocument( XElement parentElement )
        {
            {
                // Boxes and meshes go under separate elements, and models of any other type are
                // written to neither. Both elements are added even when they have nothing in them.
                XElement occlusionModelsElement = new XElement( "boxOccluders" );
                parentElement.Add( occlusionModelsElement );

                var boxModels = models_.OfType<Box>();
                foreach ( Model boxModel in boxModels )
                {
                    boxModel.AddToXmlDocument( occlusionModelsElement );
                }
            }

            {
                XElement occlusionModelsElement = new XElement( "occludeModels" );
                parentElement.Add( occlusionModelsElement );

                var occlusionModels = models_.OfType<Mesh>();
                foreach ( Model occlusionModel in occlusionModels )
                {
                    occlusionModel.AddToXmlDocument( occlusionModelsElement );
                }
            }
        }

        /// <summary>
        /// Splits a leaf recursively until every leaf's summed data size is no more than
        /// maxNodeDataSize or it holds a single model; inner nodes just pass the call on.
        /// </summary>
        public void Split( int maxNodeDataSize )
        {
            if ( IsLeaf )
            {
                int dataSize = models_.Sum( model => model.DataSize );
                // A leaf with only one model is never split, however large its data size.
                if ( dataSize > maxNodeDataSize && models_.Count > 1 )
                {
                    BoundingBox3f boundingBox = new BoundingBox3f();
                    foreach ( Model model in models_ )
                    {
                        boundingBox.Expand( model.WorldBoundingBox );
                    }

                    Model[] sortedModels = null;
                    // Models are sorted along the wider horizontal extent of the combined box, and
                    // a tie picks X. For example, a box 100 wide in X and 40 in Y orders the
                    // models by their minimum X.
                    if ( boundingBox.Max.X - boundingBox.Min.X >= boundingBox.Max.Y - boundingBox.Min.Y )
                    {
                        sortedModels = models_.OrderBy( model => model.WorldBoundingBox.Min.X ).ToArray();
                    }
                    else
                    {
                        sortedModels = models_.OrderBy( model => model.WorldBoundingBox.Min.Y ).ToArray();
                    }

                    List<Model> childNode1Models = new List<Model>();
                    List<Model> childNode2Models = new List<Model>();

                    bool childNode1 = true;
                    int nodeDataSizeAcc = 0;
                    foreach ( Model model in sortedModels )
                    {
                        if ( childNode1 )
                        {
                            // Half is integer division. For example, sizes 30, 30 and 40 total
                            // 100, so half is 50. The first 30 goes to child one (30 <= 50). The
                            // second makes 60 > 50, so the switch happens here, and the 30 and 40
                            // go to child two. After the switch, every later model goes to child
                            // two.
                            if ( nodeDataSizeAcc + model.DataSize <= ( dataSize / 2 ) || childNode1Models.Count == 0 )
                            {
                                childNode1Models.Add( model );
                                nodeDataSizeAcc += model.DataSize;
                            }
                            else
                            {
                                // The first model always goes to the first child, even when it
                                // alone is over half, so neither child is left empty.
                                childNode1 = false;
                                childNode2Models.Add( model );
                            }
                        }
                        else
                        {
                            childNode2Models.Add( model );
                        }
                    }

                    // Nulling the list makes IsLeaf false, so later calls on this node go through
                    // childNodes_.
                    models_ = null;
                    childNodes_ = new List<Node>();
                    childNodes_.Add( new Node( childNode1Models ) );
                    childNodes_.Add( new Node( childNode2Models ) );

                    foreach ( Node childNode in childNodes_ )
                    {
                        // A single model larger than the limit ends alone in a leaf, because a
                        // node with one model is not split again.
                        childNode.Split( maxNodeDataSize );
                    }
                }
            }
            else
            {
                foreach ( Node childNode in childNodes_ )
                {
                    childNode.Split( maxNodeDataSize );
                }
            }
        }

        public Node[] GetLeafNodesRecursive()
        {
            List<Node> nodeCollection = new List<Node>();
            GetLeafNodesRecursive( nodeCollection );
            return nodeCollection.ToArray();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Walks depth-first, first child before second, so leaves come out in their sorted split
        /// order.
        /// </summary>
        private void GetLeafNodesRecursive( ICollection<Node> nodeCollection )
        {
            if ( IsLeaf )
            {
                nodeCollection.Add( this );
            }
            else
            {
                foreach ( Node childNode in childNodes_ )
                {
                    childNode.GetLeafNodesRecursive( nodeCollection );
                }
            }
        }

        private bool IsLeaf
        {
            // A node counts as a leaf only when its model list exists and holds at least one
            // model.
            get { return models_ != null && models_.Any(); }
        }

        #endregion
    }
}
