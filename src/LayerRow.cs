using System;

namespace App.Layers
{
    /// <summary>
    /// One row of the Layer Settings grid; the grid binds ColorBox, Name and IsActive by name.
    /// </summary>
    public class LayerRow
    {
        public Guid UniqueId { get; set; }

        public Eto.Drawing.Image ColorBox { get; set; }

        public string Name { get; set; }

        /// <summary>Null for the first row, whose checkbox shows neither state.</summary>
        public bool? IsActive { get; set; }

        public int Weight { get; set; }
    }
}
