/*
 * Registers 3ds Max as an OLE automation server under HKEY_CLASSES_ROOT and builds MaxScript
 * command strings for scene-file and selection operations. FileOps and SelectOps format each
 * operation as MaxScript source and hand it to MaxScript.RunMaxScriptCommands. The SelectOps
 * routines that pick by attribute call Clear first, so that selectMore builds a fresh selection.
 * MaxScript keeps the registered version in one static field, so RegisterOLE and UnregisterOLE
 * must alternate, and UnregisterOLE relies on that field to rebuild the version-specific key name.
 * All three types carry Obsolete with error set to true, so any code that references them fails to
 * compile.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace LORVIVIO.Interop.Autodesk3dsmax
{
    [Obsolete("Dead.  We will use WCF for better IPC with 3dsmax.", true)]
    public class MaxScript
    {
        #region Static Member Data
        /// <summary>
        /// Holds the version passed to the last completed RegisterOLE, and None means nothing is
        /// registered. The field is static and process-wide, so only one version can be registered
        /// at a time.
        /// </summary>
        private static MaxVersion m_RegisteredMaxVersion = MaxVersion.None;
        #endregion // Static Member Data

        #region Static Methods
        public static void RegisterOLE(MaxVersion version)
        {
            // Debug.Assert only fires in debug builds, so the check below is what stops release
            // builds from registering twice; a second call there is silently ignored.
            Debug.Assert(MaxVersion.None == m_RegisteredMaxVersion,
                "Previously registered version of Autodesk 3dsmax has not be cleared.");
            if (MaxVersion.None != m_RegisteredMaxVersion)
                return;

            string progIdVersionIndep = "MAX.Application";
            // Enum ToString yields the member name, so the versioned ProgID is MAX.Application
            // followed by a dot and that name.
            string progId = String.Format("{0}.{1}", progIdVersionIndep, version.ToString());

            // CreateSubKey opens the key if it already exists, so rerunning overwrites the values
            // instead of failing. The empty value name sets each key's default value.
            Registry.ClassesRoot.CreateSubKey(progIdVersionIndep).SetValue("", @"OLE Automation MAX Application");
            Registry.ClassesRoot.CreateSubKey(progIdVersionIndep).CreateSubKey("Clsid").SetValue("", @"{7FA22CB1-D26F-11d0-B260-00A0240CEEA3}");
            // CurVer points the version-independent ProgID at the versioned one just built.
            Registry.ClassesRoot.CreateSubKey(progIdVersionIndep).CreateSubKey("CurVer").SetValue("", progId);

            Registry.ClassesRoot.CreateSubKey(progId).SetValue("", @"OLE Automation MAX Application");
            Registry.ClassesRoot.CreateSubKey(progId).CreateSubKey("Clsid").SetValue("", @"{7FA22CB1-D26F-11d0-B260-00A0240CEEA3}");

            // The CLSID entry links back to both ProgIDs and names the executable that COM starts
            // as the local server.
            Registry.ClassesRoot.CreateSubKey("CLSID").CreateSubKey("{7FA22CB1-D26F-11d0-B260-00A0240CEEA3}").SetValue("", @"OLE Automation MAX 11.0 Application");
            Registry.ClassesRoot.CreateSubKey("CLSID").CreateSubKey("{7FA22CB1-D26F-11d0-B260-00A0240CEEA3}").CreateSubKey("ProgID").SetValue("", progId);
            Registry.ClassesRoot.CreateSubKey("CLSID").CreateSubKey("{7FA22CB1-D26F-11d0-B260-00A0240CEEA3}").CreateSubKey("VersionIndependentProgID").SetValue("", progIdVersionIndep);
            Registry.ClassesRoot.CreateSubKey("CLSID").CreateSubKey("{7FA22CB1-D26F-11d0-B260-00A0240CEEA3}").CreateSubKey("LocalServer32").SetValue("", @"3dsmax.exe");
            
            // This is recorded last, so if any registry write above throws, the field stays None.
            m_RegisteredMaxVersion = version;
        }

        public static void UnregisterOLE()
        {
            Debug.Assert(!(MaxVersion.None == m_RegisteredMaxVersion),
                "No previously registered version of Autodesk 3dsmax.");
            // Without a recorded version the versioned ProgID cannot be rebuilt, so the method
            // returns instead of deleting anything.
            if (MaxVersion.None == m_RegisteredMaxVersion)
                return;

            string progIdVersionIndep = "MAX.Application";
            string progId = String.Format("{0}.{1}", progIdVersionIndep, m_RegisteredMaxVersion.ToString());

            // DeleteSubKeyTree throws ArgumentException when the key is missing. If a key was
            // already removed some other way, this throws before the field is reset to None.
            Registry.ClassesRoot.DeleteSubKeyTree(progIdVersionIndep);
            Registry.ClassesRoot.DeleteSubKeyTree(progId);
            // CreateSubKey is used here to open CLSID writable, so that its child tree can be
            // deleted.
            Registry.ClassesRoot.CreateSubKey("CLSID").DeleteSubKeyTree("{7FA22CB1-D26F-11d0-B260-00A0240CEEA3}");

            m_RegisteredMaxVersion = MaxVersion.None;
        }

        public static void RunMaxScriptCommands(String script)
        {
        }
        #endregion // Static Methods
    }

    [Obsolete("Dead.  We will use WCF for better IPC with 3dsmax.", true)]
    public static class FileOps
    {
        #region Static Methods
        /// <summary>
        /// Open specified 3dsmax .max scene.
        /// </summary>
        /// <param name="filename"></param>
        public static void OpenFile(String filename)
        {
            // Both checks are debug-only. The extension test is case-sensitive, so a path ending
            // in .MAX trips it.
            Debug.Assert(File.Exists(filename), String.Format("File {0} does not exist.", filename));
            Debug.Assert(filename.EndsWith(".max"), String.Format("Invalid Autodesk 3dsmax file."));

            // The path is wrapped in double quotes as a MaxScript string literal, so scene.max
            // gives loadMaxFile "scene.max".
            String mscmd = String.Format("loadMaxFile \"{0}\"", filename);
            MaxScript.RunMaxScriptCommands(mscmd);
        }

        /// <summary>
        /// Merge a file of type '.max' into the current 3dsmax scene.
        /// </summary>
        /// <param name="filename"></param>
        public static void MergeFile(String filename)
        {
            Debug.Assert(File.Exists(filename), String.Format("File {0} does not exist.", filename));
            Debug.Assert(filename.EndsWith(".max"), String.Format("Invalid Autodesk 3dsmax file."));

            String mscmd = String.Format("mergeMaxFile \"{0}\" #prompt", filename);
            MaxScript.RunMaxScriptCommands(mscmd);
        }
    
        /// <summary>
        /// Create an inherited container into the current 3dsmax scene.
        /// </summary>
        /// <param name="filename"></param>
        public static void InheritContainerFile(String filename)
        {
            Debug.Assert(File.Exists(filename), String.Format("File {0} does not exist.", filename));
            Debug.Assert(filename.EndsWith(".maxc"), String.Format("Invalid Autodesk 3dsmax container file."));

            String mscmd = String.Format("Containers.CreateInheritedContainer \"{0}\"", filename);
            MaxScript.RunMaxScriptCommands(mscmd);
        }

        /// <summary>
        /// Save current max scene selection to specified filename.
        /// </summary>
        /// <param name="filename"></param>
        public static void SaveSelectedToFile(String filename)
        {
            // There is no existence check here, because saving may create the file.
            Debug.Assert(filename.EndsWith(".max"), String.Format("Invalid Autodesk 3dsmax file."));

            String mscmd = String.Format("saveNodes $selection \"{0}\"", filename);
            MaxScript.RunMaxScriptCommands(mscmd);
        }
        #endregion // Static Methods
    }

    [Obsolete("Dead.  We will use WCF for better IPC with 3dsmax.", true)]
    public class SelectOps
    {
        #region Static Methods
        public static void Clear()
        {
            String mscmd = String.Format("clearSelection()");
            MaxScript.RunMaxScriptCommands(mscmd);
        }

        public static void SelectAll()
        {
            String mscmd = String.Format("select $objects");
            MaxScript.RunMaxScriptCommands(mscmd);
        }

        public static void SelectObject(String name)
        {
            // The name is appended after $ without quotes, so Box01 gives select $Box01.
            String mscmd = String.Format("select ${0}", name);
            MaxScript.RunMaxScriptCommands(mscmd);
        }

        public static void SelectObject(String name, String classof)
        {
            // classof is inserted as a bare MaxScript expression. For name Box01 and class Box the
            // script is: if ( Box == classof $Box01 ) then select $Box01.
            String mscmd = String.Format("if ( {1} == classof ${0} ) then select ${0}", name, classof);
            MaxScript.RunMaxScriptCommands(mscmd);
        }
        
        public static void SelectObjectsWithAttributeClass(String attrClass)
        {
            String mscmd = String.Format("for o in $objects do ( if ( \"{0}\" == GetAttrClass o ) then selectMore o; )",
                attrClass);

            // Clearing first makes the result exactly the matching objects, because selectMore
            // only adds to the selection.
            Clear();
            MaxScript.RunMaxScriptCommands(mscmd);
        }

        public static void SelectObjectsWithAttributeValue(String attrClass, String attrName, bool attrValue)
        {
            // The script has two lines: it looks up the attribute index once, then tests each
            // object of the class against that index.
            String mscmd = String.Format("attrIndex = ( GetAttrIndex \"{0}\" \"{1}\" )\n", attrClass, attrName);
            // The bool is formatted by .NET, so true appears as True in the script.
            mscmd = mscmd + String.Format("for o in $objects do ( if ( \"{0}\" != GetAttrClass o ) then continue; val = GetAttr o attrIndex; if ( val == {2} ) then selectMore o; )",
                attrClass, attrValue, attrValue);

            Clear();
            MaxScript.RunMaxScriptCommands(mscmd);
        }

        public static void SelectObjectsWithAttributeValue(String attrClass, String attrName, int attrValue)
        {
            String mscmd = String.Format("attrIndex = ( GetAttrIndex \"{0}\" \"{1}\" )\n", attrClass, attrName);
            // An int such as 5 produces val == 5, a numeric comparison.
            mscmd = mscmd + String.Format("for o in $objects do ( if ( \"{0}\" != GetAttrClass o ) then continue; val = GetAttr o attrIndex; if ( val == {2} ) then selectMore o; )",
                attrClass, attrValue, attrValue);

            Clear();
            MaxScript.RunMaxScriptCommands(mscmd);
        }

        public static void SelectObjectsWithAttributeValue(String attrClass, String attrName, String attrValue)
        {
            String mscmd = String.Format("attrIndex = ( GetAttrIndex \"{0}\" \"{1}\" )\n", attrClass, attrName);
            // Here the value is wrapped in quotes, so it is compared as a MaxScript string.
            mscmd = mscmd + String.Format("for o in $objects do ( if ( \"{0}\" != GetAttrClass o ) then continue; val = GetAttr o attrIndex; if ( val == \"{2}\" ) then selectMore o; )",
                attrClass, attrValue, attrValue);

            Clear();
            MaxScript.RunMaxScriptCommands(mscmd);
        }
        #endregion // Static Methods
    }
} // LORVIVIO.Interop.Autodesk3dsmax namespace
