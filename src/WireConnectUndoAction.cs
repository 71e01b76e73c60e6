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

        /// <summary>
        /// Reports true so the host recomputes after undo or redo changes a wire.
        /// </summary>
        public override bool ExpiresSolution
        {
            get
            {
                return true;
            }
        }

        public WireConnectUndoAction(Guid m, Guid n)
        {
            this.sourceId = m;
            this.targetId = n;
        }

        protected override void Internal_Undo(GH_Document doc)
        {
            // Parameters are looked up again by id on each undo or redo. If either end has been
            // deleted, the step does nothing.
            IGH_Param iGH_Param = doc.FindParameter(this.sourceId);
            IGH_Param iGH_Param2 = doc.FindParameter(this.targetId);
            if (iGH_Param != null && iGH_Param2 != null)
            {
                iGH_Param2.AddSource(iGH_Param);
            }
        }

        protected override void Internal_Redo(GH_Document doc)
        {
            IGH_Param iGH_Param = doc.FindParameter(this.sourceId);
            IGH_Param iGH_Param2 = doc.FindParameter(this.targetId);
            if (iGH_Param != null && iGH_Param2 != null)
            {
                iGH_Param2.RemoveSource(iGH_Param);
            }
        }
    }
}
