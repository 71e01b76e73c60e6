using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Newtonsoft.Json;
using GH_IO.Serialization;
using rh = Rhino;

namespace App.Layers
{
    /// <summary>
    /// Holds all wire profiles AND every document's layout in one place.
    /// </summary>
    public class WireProfile
    {
        /// <summary>
        /// The available wire profiles / layers.
        /// </summary>
        public List<LayerInfo> Layers
        {
            get
            {
                return this.layers;
            }
            set
            {
                this.layers = value;
            }
        }

        public List<DocumentWireProfile> Documents
        {
            get
            {
                return this.documents;
            }
            set
            {
                this.documents = value;
            }
        }

        private List<LayerInfo> layers = new List<LayerInfo>();

        private List<DocumentWireProfile> documents = new List<DocumentWireProfile>();
    }
}
