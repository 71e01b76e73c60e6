using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.GUI.Canvas;
using GH_IO.Serialization;
using Newtonsoft.Json;
using rh = Rhino;

namespace App.Layers
{
    /// <summary>
    /// Holds a single document's saved wire connections.
    /// </summary>
    public class DocumentWireProfile
    {
        public Guid DocumentID { get; set; }

        public string DocumentName { get; set; }

        /// <summary>
        /// The saved connections for this document.
        /// </summary>
        public List<WireRecord> Connections
        {
            get
            {
                return this.connections;
            }
            set
            {
                this.connections = value;
            }
        }

        private List<WireRecord> connections = new List<WireRecord>();
    }
}
