/*
 * Runs at Grasshopper load to set up licensing and wire storage, reload saved layers, and hook
 * canvas and document events so one static WireLayerController follows the canvas. Menu insertion
 * waits on Rhino idle until the document editor exists. The controller is created on the first
 * canvas when licensed. A document switch clears tag artists and rebuilds wires, while canvas
 * destruction or StopWatching disposes the controller so StartWatching can create a new one.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace App.Layers
{
    public class WirePlugin : GH_AssemblyPriority
    {
        static WireLayerController controller = null;
        static WirePlugin instance = null;

        //When the assembly fully loads
        public override GH_LoadingInstruction PriorityLoad()
        {

            // Loading stops here when a debugger is attached, before the instance or any handler
            // is set.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                RhinoApp.WriteLine(" Elmero blocked by debugging tools.");
                return GH_LoadingInstruction.Abort;
            }


            // Stored because the static StartWatching subscribes this object's handlers.
            instance = this;

            Licensing.Initialize();
            WireProfileStorage.EnsureDefaultProfile();
            RhinoApp.Idle += OnIdle;

            WireManager.ReloadState();

            //Waiting Grasshopper window initialized
            Instances.CanvasCreated += OnCanvasCreated;

            return GH_LoadingInstruction.Proceed;
        }

        /// <summary>
        /// Runs on every idle until the editor exists, then unsubscribes so the menu is inserted
        /// once. Removing before adding keeps the document handler from being attached twice.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            if (Instances.DocumentEditor == null) return;

            RhinoApp.Idle -= OnIdle;
            MenuBuilder.InsertMenu(Instances.DocumentEditor);

            if (!Licensing.IsLicensed()) return;

            if (Instances.ActiveCanvas != null)
            {
                Instances.ActiveCanvas.DocumentChanged -= OnDocumentChanged;
                Instances.ActiveCanvas.DocumentChanged += OnDocumentChanged;
            }
        }

        /// <summary>
        /// One-shot handler; validation runs on a background task that is not awaited, so watching
        /// starts immediately.
        /// </summary>
        private void OnCanvasCreated(GH_Canvas canvas)
        {
            Instances.CanvasCreated -= OnCanvasCreated;
            if (!Licensing.IsLicensed())
            {
                RhinoApp.WriteLine(Messages.GetLicenseMessage() ?? "");
                return;
            }

            Task.Run(async () => await Licensing.ValidateAsync(canvas));


            StartWatching(canvas);
        }


        private void OnCanvasDestroyed(GH_Canvas canvas)
        {
            Instances.CanvasDestroyed -= OnCanvasDestroyed;
            if (Instances.ActiveCanvas != null)
            {
                Instances.ActiveCanvas.DocumentChanged -= OnDocumentChanged;
            }

            if (controller != null)
            {
                controller.Dispose();
                controller = null;
            }
        }

        /// <summary>
        /// Does nothing for a null canvas or when a controller already exists, so repeat calls
        /// never create a second one. Depends on instance having been set by PriorityLoad.
        /// </summary>
        public static void StartWatching(GH_Canvas canvas)
        {
            if (canvas == null || controller != null) return;

            controller = new WireLayerController(canvas);

            Instances.CanvasDestroyed += instance.OnCanvasDestroyed;
            canvas.DocumentChanged -= instance.OnDocumentChanged;
            canvas.DocumentChanged += instance.OnDocumentChanged;

            if (canvas.Document != null)
            {
                controller.RebuildWires(canvas.Document);
            }
        }


        public static void StopWatching()
        {
            GH_Canvas canvas = Instances.ActiveCanvas;
            if (canvas != null && instance != null)
            {
                canvas.DocumentChanged -= instance.OnDocumentChanged;
            }

            controller?.Dispose();

            controller = null;
        }

        /// <summary>
        /// Only a switch to a non-null document clears artists and rebuilds; closing to no document
        /// leaves the current state.
        /// </summary>
        private void OnDocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
        {
            if (e.NewDocument != null)
            {
                if (Instances.ActiveCanvas != null)
                {
                    Instances.ActiveCanvas.RemoveAllTagArtists();
                }

                controller?.RebuildWires(e.NewDocument);
            }
        }
    }
}
