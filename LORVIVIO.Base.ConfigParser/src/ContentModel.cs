/*
 * Managed face of a native content model. The constructor builds the managed root group from the
 * native root node and resolves input links across the tree. Nodes call RaiseChangedEvent after
 * edits so that Changed subscribers are told. SaveXml and GetModelPtr pass straight through to the
 * native model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using configParser;

namespace LORVIVIO.Base.ConfigParser
{
    public class ContentModel : global::System.IDisposable
    {

        private ModelChangedHandler m_event_Changed;
        private ContentNodeGroup m_Root;
        private unsafe configParser.ContentModel* m_pData;

        public event ModelChangedHandler Changed
        {
            // Synchronized makes add and remove lock on this instance, so concurrent subscriptions
            // are not lost.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_event_Changed = (ModelChangedHandler)global::System.Delegate.Combine(m_event_Changed, value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_event_Changed = (ModelChangedHandler)global::System.Delegate.Remove(m_event_Changed, value);
            }
        }

        protected void raise_Changed(ContentModel model)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null test and the call cannot leave a null to invoke.
            ModelChangedHandler changedHandler = m_event_Changed;
            if (changedHandler != null)
            {
                changedHandler(model);
            }
        }

        /// <summary>
        /// Returns root content node.
        /// </summary>
        [Browsable(false)]
        public ContentNodeGroup Root
        {
            get
            {
                return this.m_Root;
            }
        }


        public unsafe ContentModel(configParser.ContentModel* model)
        {

            m_pData = model;
            // The root has no parent and points back to this model. ResolveInputNodes then runs
            // over the tree, children before each group.
            m_Root = new ContentNodeGroup(Module1.ContentModel_GetRootNode(m_pData), null, this);
            this.m_Root.ResolveInputNodes();
        }

        /// <summary>
        /// Write content model out to filesystem.
        /// </summary>
        public unsafe bool SaveXml()
        {
            return Module1.ContentModel_SaveXml(m_pData);
        }


        /// <summary>
        /// Raises the ModelChanged Event.
        /// </summary>
        public void RaiseChangedEvent()
        {
            ModelChangedHandler changedHandler = this.m_event_Changed;
            if (changedHandler != null)
                changedHandler(this);
        }


        /// <summary>
        /// Return native Content Model pointer.
        /// </summary>
        public unsafe configParser.ContentModel* GetModelPtr()
        {
            return m_pData;
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only drops the pointer; no native call frees it, so the native model stays with
                // whoever supplied it.
                m_pData = null;
            }
        }


        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
