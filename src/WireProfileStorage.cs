/*
 * Persists plugin data under the user's application data folder. It keeps a JSON file with the
 * layer list, one binary GH_LooseChunk file per document named by its document id in a projects
 * subfolder, and a counter stored as XOR-masked decimal text. Profile saves and loads empty
 * Documents, so per-document connections live only in the per-document files. Most failures are
 * caught and logged to the Rhino command line or swallowed, returning defaults, but
 * DeleteDocumentPackage does not catch. Static initializers run in textual order, so DataFolder
 * must stay declared above the paths built from it.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Collections.Generic;
using Newtonsoft.Json;
using GH_IO.Serialization;
using rh = Rhino;

namespace App.Layers
{
    /// <summary>
    /// Static class for loading and saving the wire profile AND per-document layouts as a modular file database.
    /// </summary>
    static class WireProfileStorage
    {
        /// <summary>
        /// Ensures the profile file and subdirectories exist. Creates with defaults if missing.
        /// </summary>
        public static void EnsureDefaultProfile()
        {
            // An existing profiles file is never overwritten; only a missing one leads to folder
            // creation and the five default layers, each colour at alpha 150.
            try
            {
                if (File.Exists(WireProfileStorage.ProfilesFile))
                {
                    return;
                }
                if (!Directory.Exists(WireProfileStorage.DataFolder))
                {
                    Directory.CreateDirectory(WireProfileStorage.DataFolder);
                }
                if (!Directory.Exists(WireProfileStorage.ProjectsFolder))
                {
                    Directory.CreateDirectory(WireProfileStorage.ProjectsFolder);
                }
                WireProfileStorage.SaveProfile(new WireProfile
                {
                    Layers = new List<LayerInfo>
                    {
                        new LayerInfo("Default Wire", Color.FromArgb(150, 139, 0, 0),   7),
                        new LayerInfo("Static Wire",   Color.FromArgb(150, 0, 200, 0),  3),
                        new LayerInfo("Upstrem Wire",   Color.FromArgb(150, 65, 105, 225),3),
                        new LayerInfo("Volatile Wire",  Color.FromArgb(150, 255, 165, 0), 3),
                        new LayerInfo("Restricted Wire",Color.FromArgb(150, 255, 0, 0),   3)
                    },
                    Documents = new List<DocumentWireProfile>()
                });
            }
            catch (Exception ex)
            {
                Rhino.RhinoApp.WriteLine("Error creating default data profile: " + ex.Message);
            }
        }


        /// <summary>
        /// Saves the global profile configurations to the profiles file.
        /// </summary>
        public static void SaveProfile(WireProfile profile)
        {
            try
            {
                if (!Directory.Exists(WireProfileStorage.DataFolder))
                {
                    Directory.CreateDirectory(WireProfileStorage.DataFolder);
                }
                // A new profile carries only the layers and an empty document list, so the
                // caller's profile keeps its Documents while the file never stores them.
                WireProfile copy = new WireProfile()
                {
                    Layers = profile.Layers,
                    Documents = new List<DocumentWireProfile>()
                };
                // WriteAllText replaces the whole file, and a failed write is only logged.
                string contents = JsonConvert.SerializeObject(copy, Formatting.Indented);
                File.WriteAllText(WireProfileStorage.ProfilesFile, contents);
            }
            catch (Exception ex)
            {
                Rhino.RhinoApp.WriteLine("[Wirezz ERROR] Failed saving global profile: " + ex.Message);
            }
        }


        /// <summary>
        /// Loads the global profile configurations from the profiles file.
        /// </summary>
        public static WireProfile LoadProfile()
        {
            // A missing file is created with defaults first; if that fails, the read below throws
            // and the catch returns an empty profile.
            if (!File.Exists(WireProfileStorage.ProfilesFile))
            {
                WireProfileStorage.EnsureDefaultProfile();
            }
            try
            {
                WireProfile profile = JsonConvert.DeserializeObject<WireProfile>(File.ReadAllText(WireProfileStorage.ProfilesFile));
                // Layers is normalised to an empty list and Documents is discarded whatever the
                // file held, so callers can use both without null checks.
                if (profile.Layers == null)
                {
                    profile.Layers = new List<LayerInfo>();
                }
                profile.Documents = new List<DocumentWireProfile>();
                return profile;
            }
            catch (Exception ex)
            {
                Rhino.RhinoApp.WriteLine("[Wirezz ERROR] Failed loading configuration data: " + ex.Message);
                // Any read or parse failure, including a null deserialisation result whose Layers
                // access throws, returns a fresh empty profile rather than null.
                return new WireProfile();
            }
        }

        /// <summary>
        /// Saves a single isolated document project to a modular .ghbin file.
        /// </summary>
        public static void SaveDocumentPackage(DocumentWireProfile package)
        {
            // A package without an id is ignored because the id names the file.
            if (package == null || package.DocumentID == Guid.Empty)
            {
                return;
            }
            try
            {
                if (!Directory.Exists(WireProfileStorage.ProjectsFolder))
                {
                    Directory.CreateDirectory(WireProfileStorage.ProjectsFolder);
                }
                string path = Path.Combine(WireProfileStorage.ProjectsFolder, $"{package.DocumentID}.ghbin");
                // The chunk holds DocumentID, DocumentName and ConnectionCount, then Source,
                // Target and LayerID indexed by position; two connections write Source(0),
                // Source(1) and so on. LoadDocumentPackage reads the same keys, so the two methods
                // must change together.
                GH_LooseChunk ghLooseChunk = new GH_LooseChunk("WirezzIsolatedDocumentPackage");
                ghLooseChunk.SetGuid("DocumentID", package.DocumentID);
                ghLooseChunk.SetString("DocumentName", package.DocumentName);
                ghLooseChunk.SetInt32("ConnectionCount", package.Connections.Count);
                for (int i = 0; i < package.Connections.Count; i++)
                {
                    WireRecord record = package.Connections[i];
                    ghLooseChunk.SetGuid("Source", i, record.SourceId);
                    ghLooseChunk.SetGuid("Target", i, record.TargetId);
                    ghLooseChunk.SetGuid("LayerID", i, record.LayerId);
                }
                byte[] bytes = ghLooseChunk.Serialize_Binary();
                // Overwrites any earlier package for the same document.
                File.WriteAllBytes(path, bytes);
            }
            catch (Exception ex)
            {
                Rhino.RhinoApp.WriteLine("[Wirezz ERROR] Failed package output on standalone write: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads a standalone modular isolated document project file.
        /// </summary>
        public static DocumentWireProfile LoadDocumentPackage(Guid documentId)
        {
            // Returns null both for a missing file and for one that fails to read or parse, so
            // callers cannot tell the two cases apart.
            string path = Path.Combine(WireProfileStorage.ProjectsFolder, $"{documentId}.ghbin");
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                byte[] bytes = File.ReadAllBytes(path);
                GH_LooseChunk ghLooseChunk = new GH_LooseChunk("WirezzIsolatedDocumentPackage");
                ghLooseChunk.Deserialize_Binary(bytes);
                DocumentWireProfile package = new DocumentWireProfile
                {
                    DocumentID = ghLooseChunk.GetGuid("DocumentID"),
                    DocumentName = ghLooseChunk.GetString("DocumentName")
                };
                // Without ConnectionCount the package loads with an empty connection list instead
                // of failing.
                if (ghLooseChunk.ItemExists("ConnectionCount"))
                {
                    int count = ghLooseChunk.GetInt32("ConnectionCount");
                    for (int i = 0; i < count; i++)
                    {
                        WireRecord record = new WireRecord
                        {
                            SourceId = ghLooseChunk.GetGuid("Source", i),
                            TargetId = ghLooseChunk.GetGuid("Target", i),
                            LayerId = ghLooseChunk.GetGuid("LayerID", i)
                        };
                        package.Connections.Add(record);
                    }
                }
                return package;
            }
            catch (Exception ex)
            {
                Rhino.RhinoApp.WriteLine("[Wirezz ERROR] Failed parsing modular package file template: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes count as decimal text, XOR-ing byte i with key character i modulo the key length.
        /// For 1234 that gives four bytes, the last masked with key character 3. Every error is
        /// swallowed, so a failed save is silent.
        /// </summary>
        internal static void SaveCounter(int count)
        {
            try
            {
                if (!Directory.Exists(WireProfileStorage.DataFolder))
                {
                    Directory.CreateDirectory(WireProfileStorage.DataFolder);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(count.ToString());
                for (int i = 0; i < bytes.Length; i++)
                {
                    // XOR of a char and a byte yields an int; the cast keeps its low eight bits.
                    bytes[i] = (byte)(bytes[i] ^ WireProfileStorage.XorKey[i % WireProfileStorage.XorKey.Length]);
                }
                File.WriteAllBytes(WireProfileStorage.CounterFile, bytes);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the same XOR, which undoes itself, then parses the text. A missing, unreadable
        /// or non-numeric file all give 0, so the count starts over from zero.
        /// </summary>
        internal static int LoadCounter()
        {
            try
            {
                if (!File.Exists(WireProfileStorage.CounterFile))
                {
                    return 0;
                }
                byte[] bytes = File.ReadAllBytes(WireProfileStorage.CounterFile);
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)(bytes[i] ^ WireProfileStorage.XorKey[i % WireProfileStorage.XorKey.Length]);
                }
                int result;
                if (int.TryParse(Encoding.UTF8.GetString(bytes), out result))
                {
                    return result;
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Deletes a specific standalone document project file.
        /// </summary>
        public static void DeleteDocumentPackage(Guid documentId)
        {
            // File.Delete errors are not caught here and reach the caller; a missing file is a
            // silent no-op.
            string path = Path.Combine(WireProfileStorage.ProjectsFolder, $"{documentId}.ghbin");
            if (File.Exists(path))
            {
                File.Delete(path);
                Rhino.RhinoApp.WriteLine($"[Wirezz] Purged layout package file permanently from disk: {documentId}.ghbin");
            }
        }

        /// <summary>
        /// Disk path to the folder holding the profile file, project files and counter.
        /// </summary>
        internal static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elmero");

        /// <summary>
        /// Disk path to the wire profiles configuration file storing the available profiles.
        /// </summary>
        private static readonly string ProfilesFile = Path.Combine(WireProfileStorage.DataFolder, "ElmeroProfiles.json");

        /// <summary>
        /// Disk path to the directory containing isolated layout files per document.
        /// </summary>
        private static readonly string ProjectsFolder = Path.Combine(WireProfileStorage.DataFolder, "Projects");

        /// <summary>
        /// Disk path to the usage counter file.
        /// </summary>
        private static readonly string CounterFile = Path.Combine(WireProfileStorage.DataFolder, "counter.ghbin");

        /// <summary>
        /// Shared by SaveCounter and LoadCounter. Changing it makes existing counter files decode
        /// to different text, so LoadCounter may return 0 or another number.
        /// </summary>
        internal static readonly string XorKey = "XOR_KEY_PLACEHOLDER";
    }
}
