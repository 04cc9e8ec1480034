/*
 * Reads the COM+ catalog through a COM object created from a fixed CLSID, either to restart one
 * named application or to fill a tree node with applications that host .NET components. Recycle is
 * static and needs no instance, while Populate uses the fonts and path callback given to the
 * constructor. Populate counts an application as .NET when one of its components has both CodeBase
 * and RuntimeVersion values under its InprocServer32 registry key. It then keeps only applications
 * with a nonzero Activation value and an ID other than one excluded ID. Failures go to Trace and
 * either end the work or skip one application.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using aries.Agent.Util;
using Microsoft.Win32;
using System.Drawing;
using ComplusInstaller;

namespace IISConfigHelper
{
    class ComplusMetabase
    {
        /// <summary>
        /// Maps an AppPoolItemEntry to a file path; Populate checks whether that file exists to
        /// choose each node's font and image.
        /// </summary>
        private readonly IisMetabase.GetAriesConfFilePathFunc _getAriesConfFilePathFunc;
        private readonly Font _normalFont;
        private readonly Font _boldFont;

        public ComplusMetabase(Font normalFont, Font boldFont, IisMetabase.GetAriesConfFilePathFunc getAriesConfFilePathFunc)
        {
            _normalFont = normalFont;
            _boldFont = boldFont;
            _getAriesConfFilePathFunc = getAriesConfFilePathFunc;
        }

        /// <summary>
        /// Finds the COM+ application whose name matches complusName ignoring case, then shuts it
        /// down and starts it again; only the first match is restarted. A missing catalog or
        /// collection, or a failing Populate, is traced and returns without restarting anything,
        /// but exceptions from the shutdown or start calls are not caught here.
        /// </summary>
        public static void Recycle(string complusName)
        {
            ICOMAdminCatalog2 cat = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("{F618C514-DFB8-11D1-A2CF-00805FC79235}"))) as ICOMAdminCatalog2;
            if (cat == null)
            {
                Trace.WriteLine("ICOMAdminCatalog2 is null");
                return;
            }

            ICatalogCollection applications;
            try
            {
                applications = cat.GetCollection("Applications") as ICatalogCollection;
                if (applications == null)
                {
                    Trace.WriteLine("ICOMAdminCatalog2.GetCollection is null");
                    return;
                }
                // The catalog collection holds no items until Populate reads them, so this call
                // must come before Count is read.
                applications.Populate();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Recycle.Populate: {0}", e));
                return;
            }

            int count = applications.Count;
            for (int i = 0; i < count; i++)
            {
                ICatalogObject application = applications[i] as ICatalogObject;
                if (application != null)
                {
                    string appName = (string) application.Name;
                    if (appName.Equals(complusName, StringComparison.OrdinalIgnoreCase))
                    {
                        cat.ShutdownApplication(appName);
                        cat.StartApplication(appName);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the children of complusNode with one node per qualifying COM+ application, and
        /// does nothing for a null node. Each node's Tag holds an AppPoolItemEntry named after the
        /// application, with AppType COMPLUS and WebGardenCount taken from the application's
        /// ConcurrentApps property.
        /// </summary>
        internal void Populate(TreeNode complusNode)
        {
            if (complusNode == null)
                return;

            // Old children are cleared before the catalog is opened, so any early return below
            // leaves the node empty rather than stale.
            complusNode.Nodes.Clear();

            ICOMAdminCatalog2 cat = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("{F618C514-DFB8-11D1-A2CF-00805FC79235}"))) as ICOMAdminCatalog2;
            if (cat == null)
            {
                Trace.WriteLine("ICOMAdminCatalog2 is null");
                return;
            }

            ICatalogCollection applications;
            try
            {
                applications = cat.GetCollection("Applications") as ICatalogCollection;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Populate: {0}", e));
                return;
            }

            if (applications == null)
            {
                Trace.WriteLine("ICOMAdminCatalog2.GetCollection is null");
                return;
            }

            try
            {
                applications.Populate();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Populate: " + e.ToString());
                return;
            }
            int count = applications.Count;
            Trace.WriteLine("# of COM+ Apps == " + count.ToString());
            for (int i = 0; i < count; i++)
            {
                // Each application has its own try, so an error in one, such as a failing property
                // cast, is traced and the loop goes on to the next.
                try
                {
                    ICatalogObject application = applications[i] as ICatalogObject;
                    if (application != null)
                    {
                        string appName = (string)application.Name;

                        // Components are read per application by passing that application's Key to
                        // the parent collection's GetCollection.
                        ICatalogCollection clsids = applications.GetCollection("Components", application.Key) as ICatalogCollection;
                        if (clsids != null)
                        {
                            clsids.Populate();
                            bool hasDotnetDll = false;
                            for (int j = 0; j < clsids.Count; j++)
                            {
                                ICatalogObject clsid = clsids[j] as ICatalogObject;
                                if (clsid != null)
                                {
                                    // The component Key is used as the CLSID. The plain CLSID path
                                    // is tried first, then the Wow6432Node path used for 32-bit
                                    // registrations.
                                    RegistryKey regSub = Registry.ClassesRoot.OpenSubKey(string.Format(@"CLSID\{0}\InprocServer32", clsid.Key));
                                    if (regSub == null)
                                    {
                                        regSub = Registry.ClassesRoot.OpenSubKey(string.Format(@"Wow6432Node\CLSID\{0}\InprocServer32", clsid.Key));
                                    }

                                    if (regSub != null)
                                    {
                                        object codebase = regSub.GetValue("CodeBase");
                                        object runtimeversion = regSub.GetValue("RuntimeVersion");
                                        // Both values must be present; CodeBase alone or
                                        // RuntimeVersion alone does not mark the application as
                                        // .NET.
                                        if ((codebase != null) && (runtimeversion != null))
                                        {
                                            hasDotnetDll = true;
                                            break; // no need to go through the rest.
                                        }
                                    }
                                }
                            }
                            if (hasDotnetDll)
                            {
                                AppPoolItemEntry appPool = new AppPoolItemEntry();
                                appPool.Name = appName;
                                appPool.AppType = AppType.COMPLUS;
                                // An Activation value of 0 skips the application, and so does a
                                // null or empty ID. The ID is upper-cased so that the comparison
                                // with the excluded ID ignores case.
                                int isActive = (int)application["Activation"];
                                if (isActive != 0)
                                {
                                    string appId = application["ID"] as string;
                                    if ((appId != null) && (appId != ""))
                                    {
                                        appId = appId.ToUpperInvariant();
                                        if (appId != "{2B4D7D4F-D54D-4932-A984-B144401FCE0B}")
                                        {
                                            appPool.WebGardenCount = (int)application["ConcurrentApps"];
                                            TreeNode child = new TreeNode();
                                            child.Text = appPool.Name;
                                            child.Tag = appPool;
                                            // When the callback's path names an existing file, the
                                            // node gets the bold font and image index 7; otherwise
                                            // it gets the normal font and image index 2.
                                            if (File.Exists(_getAriesConfFilePathFunc(appPool)))
                                            {
                                                child.NodeFont = _boldFont;
                                                child.ImageIndex = 7;
                                                child.SelectedImageIndex = 7;
                                            }
                                            else
                                            {
                                                child.NodeFont = _normalFont;
                                                child.ImageIndex = 2;
                                                child.SelectedImageIndex = 2;
                                            }

                                            complusNode.Nodes.Add(child);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Trace.WriteLine(appName + " has DotnetDll: " + hasDotnetDll);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
        }
    }
}
