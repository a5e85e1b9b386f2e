using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LORVIVIO.Base.ConfigParser
{
    /// <summary>
    /// Represents a content node, part of the content tree.
    /// </summary>
    public partial class ContentNode : IDisposable
    {

        /// <summary>
        /// Parent node.
        /// </summary>
        protected ContentNode m_Parent;

        /// <summary>
        /// List of input dependency nodes.
        /// </summary>
        protected List<ContentNode> m_aInputs;

        /// <summary>
        /// List of output nodes.
        /// </summary>
        protected List<ContentNode> m_aOutputs;

        /// <summary>
        /// Native pointer to configParser ContentNode.
        /// </summary>
        protected unsafe configParser.ContentNode* m_pNode;

        /// <summary>
        /// Pointer to managed model.
        /// </summary>
        protected ContentModel m_Model;

        /// <summary>
        /// Returns node's name.
        /// </summary>
        [Category("Core")]
        [Description("Content node name.")]
        public unsafe string Name
        {
            get
            {
                // The native string is copied into a managed string, so the result stays valid
                // after the native buffer changes.
                sbyte* name = Module1.ContentNode_GetName(m_pNode);
                return new string(name);
            }
        }

        /// <summary>
        /// Returns node's parent.
        /// </summary>
        [Browsable(false)]
        [Category("Core")]
        [Description("Parent node.")]
        public ContentNode Parent
        {
            get
            {
                return m_Parent;
            }
        }

        [Browsable(false)]
        [Category("Core")]
        [Description("Input dependency nodes.")]
        public ContentNode[] Inputs
        {
            get
            {
                // Returns a copy, so callers cannot change the list without going through AddInput
                // or RemoveInput.
                return m_aInputs.ToArray();
            }
        }

        /// <summary>
        /// Returns node's outputs.
        /// </summary>
        [Browsable(false)]
        [Category("Core")]
        [Description("Output nodes.")]
        public ContentNode[] Outputs
        {
            get
            {
                return m_aOutputs.ToArray();
            }
        }

        /// <summary>
        /// Returns node's XML source filename.
        /// </summary>
        [Category("Source XML")]
        [Description("XML source filename.")]
        public unsafe string XmlFilename
        {
            get
            {
                sbyte* filename = Module1.ContentNode_GetXmlSourceFilename(m_pNode);
                return new string(filename);
            }
        }

        /// <summary>
        /// Returns node's source XML filename line number.
        /// </summary>
        [Category("Source XML")]
        [Description("XML source file line number.")]
        public unsafe int XmlLine
        {
            get
            {
                return Module1.ContentNode_GetXmlSourceLine(m_pNode);
            }
        }

        /// <summary>
        /// Returns node XML source type.
        /// </summary>
        [Category("Source XML")]
        [Description("XML source type identifier.")]
        public unsafe string XmlType
        {
            get
            {
                sbyte* type = Module1.ContentNode_GetXmlSourceType(m_pNode);
                return new string(type);
            }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="node"></param>
        public unsafe ContentNode(ContentNode node)
        {
            m_Parent = node.m_Parent;
            m_pNode = node.m_pNode;
            m_Model = node.m_Model;
            m_aInputs = new List<ContentNode>();
            m_aInputs.AddRange(node.m_aInputs.ToArray());
            m_aOutputs = new List<ContentNode>();
            m_aOutputs.AddRange(node.m_aOutputs.ToArray());
        }


        /// <summary>
        /// Construct a managed content node.
        /// </summary>
        /// <param name="pNode">Native ConfigParser::ContentNode*.</param>
        /// <param name="parent">Managed ContentNode parent.</param>
        public unsafe ContentNode(configParser.ContentNode* pNode, ContentNode parent, ContentModel model)
        {
            // Input and output lists start empty. Resolving them is left to ResolveInputNodes.
            m_Parent = parent;
            m_pNode = pNode;
            m_Model = model;
            m_aInputs = new List<ContentNode>();
            m_aOutputs = new List<ContentNode>();
        }


        /// <summary>
        /// Releases the native node pointer.
        /// </summary>
        private unsafe void dispose_Unmanaged()
        {
            // Only drops the reference. The native node belongs to the model, so it is not freed
            // here.
            m_pNode = null;
        }

        /// <summary>
        /// Return ContentNode native pointer.
        /// </summary>
        /// <returns></returns>
        public unsafe configParser.ContentNode* GetPtr()
        {
            return m_pNode;
        }

        /// <summary>
        /// Return index of node in InputNodes list; else -1.
        /// </summary>
        public int InputIndexOf(ContentNode node)
        {
            // Matches by reference, not by name. Returns -1 when the node is absent.
            for (int index = 0; index < m_aInputs.Count; ++index)
            {
                if (node == m_aInputs[index])
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// Add input node dependency.
        /// </summary>
        public unsafe void AddInput(ContentNode node)
        {
            // The native tree is updated before the managed list, so the change event fires only
            // after both hold the new input.
            Module1.AttachContentNode(m_pNode, node.m_pNode);
            m_aInputs.Add(node);
            m_Model.RaiseChangedEvent();
        }


        /// <summary>
        /// Remove input node dependency.
        /// </summary>
        public void RemoveInput(ContentNode node)
        {
            // An absent node gives index -1, which is passed straight to RemoveInputAt.
            RemoveInputAt(InputIndexOf(node));
        }

        /// <summary>
        /// Return index of node in OutputNodes list; else -1.
        /// </summary>
        public int OutputIndexOf(ContentNode node)
        {
            // Reference match, as in InputIndexOf.
            for (int index = 0; index < m_aOutputs.Count; ++index)
            {
                if (node == m_aOutputs[index])
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// Add output node.
        /// </summary>
        public unsafe void AddOutput(ContentNode node)
        {
            // The native call runs before the managed list is updated and the change event is
            // raised; the output node takes this node as its input.
            Module1.AttachContentNode(node.m_pNode, m_pNode);
            m_aOutputs.Add(node);
            m_Model.RaiseChangedEvent();
        }


        /// <summary>
        /// Remove output node.
        /// </summary>
        public void RemoveOutput(ContentNode node)
        {
            RemoveOutputAt(OutputIndexOf(node));
        }


        /// <summary>
        /// Raises the Model Changed Event.
        /// </summary>
        protected void RaiseModelChangedEvent()
        {
            // Throws if the node was built without a model.
            m_Model.RaiseChangedEvent();
        }


        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                dispose_Unmanaged();
            }
        }


        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
