using System.Collections.Generic;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents a read-only collection of drop targets for a single drop area with added helper
    /// methods to access items quickly.
    /// </summary>
    internal class DropTargetCollection
    {
        #region Fields
        /// <summary>
        /// The underlying collection.
        /// </summary>
        private readonly IDropTarget[] _targets;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DropTargetCollection"/> class.
        /// </summary>
        public DropTargetCollection(IReadOnlyList<IDropTarget> targets)
        {
            // The targets are copied into a private array so later changes to the source list do
            // not affect this collection.
            _targets = new IDropTarget[targets.Count];
            List<IDropTarget> tabTargets = new List<IDropTarget>(targets.Count);
            for (int i = 0; i < targets.Count; i++)
            {
                IDropTarget target = targets[i];
                _targets[i] = target;
                // If more than one target has the same edge or center type, the last one wins.
                // Types not listed in the switch are kept in the array but get no accessor.
                switch (target.Type)
                {
                    case DropTargetType.Center:
                        this.HasCenterTarget = true;
                        // A center target also counts as being in the center, as do the four split
                        // targets below; tab and panel targets do not.
                        this.HasTargetsInCenter = true;
                        this.Center = target;
                        break;
                    case DropTargetType.Left:
                        this.Left = target;
                        break;
                    case DropTargetType.Right:
                        this.Right = target;
                        break;
                    case DropTargetType.Top:
                        this.Top = target;
                        break;
                    case DropTargetType.Bottom:
                        this.Bottom = target;
                        break;
                    case DropTargetType.SplitLeft:
                        this.HasTargetsInCenter = true;
                        break;
                    case DropTargetType.SplitRight:
                        this.HasTargetsInCenter = true;
                        break;
                    case DropTargetType.SplitTop:
                        this.HasTargetsInCenter = true;
                        break;
                    case DropTargetType.SplitBottom:
                        this.HasTargetsInCenter = true;
                        break;
                    case DropTargetType.TabBefore:
                        tabTargets.Add(target);
                        break;
                    case DropTargetType.TabAfter:
                        tabTargets.Add(target);
                        break;
                    case DropTargetType.Panel:
                        tabTargets.Add(target);
                        break;
                }
            }

            // Tab and panel targets keep the order they had in the input list.
            TabTargets = tabTargets.ToArray();
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the drop target which has a type of bottom.
        /// </summary>
        public IDropTarget Bottom { get; }

        /// <summary>
        /// Gets the drop target which has a type of center.
        /// </summary>
        public IDropTarget Center { get; }

        /// <summary>
        /// Gets a value indicating whether this collection has a target with a type of center.
        /// </summary>
        public bool HasCenterTarget { get; }

        /// <summary>
        /// Gets a value indicating whether this collection has targets that are direct children of
        /// the center target.
        /// </summary>
        public bool HasTargetsInCenter { get; }

        /// <summary>
        /// Gets the drop target which has a type of left.
        /// </summary>
        public IDropTarget Left { get; }

        /// <summary>
        /// Gets the drop target which has a type of right.
        /// </summary>
        public IDropTarget Right { get; }

        /// <summary>
        /// Gets the targets that are not edge targets.
        /// </summary>
        public IReadOnlyList<IDropTarget> TabTargets { get; }

        /// <summary>
        /// Gets the drop target which has a type of top.
        /// </summary>
        public IDropTarget Top { get; }
        #endregion Properties
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.DropTargetCollection {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
