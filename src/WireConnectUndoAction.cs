/*
 * Records one disconnected wire by the instance ids of its two parameters, so Grasshopper's undo
 * system can reconnect it on undo and disconnect it again on redo. Both parameters are looked up
 * in the document each time, and a missing end makes the step do nothing.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;

namespace App.Layers
{
    /// <summary>
    /// Undoable action to restore a single wire connection.
    /// </summary>
    class WireConnectUndoAction : GH_UndoAction
    {
        private Guid sourceId;

        private Guid targetId;

        public override bool ExpiresSolution
        {
            get
            {
                return true;
            }
        }

        public WireConnectUndoAction(Guid sourceId, Guid targetId)
        {
            this.sourceId = sourceId;
            this.targetId = targetId;
        }

        /// <summary>
        /// Undo re-adds the source because this action is recorded for a wire that is being
        /// removed.
        /// </summary>
        protected override void Internal_Undo(GH_Document doc)
        {
            IGH_Param source = doc.FindParameter(this.sourceId);
            IGH_Param target = doc.FindParameter(this.targetId);
            if (source != null && target != null)
            {
                target.AddSource(source);
            }
        }

        protected override void Internal_Redo(GH_Document doc)
        {
            IGH_Param source = doc.FindParameter(this.sourceId);
            IGH_Param target = doc.FindParameter(this.targetId);
            if (source != null && target != null)
            {
                target.RemoveSource(source);
            }
        }
    }
}
