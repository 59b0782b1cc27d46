using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
	/// <summary>
	/// TargetCatalog provides the mechanism to search for Target Descriptors as well
	/// as maintain the list of known Catalogs
	/// </summary>
	public class TargetCatalog
	{
        /// <summary>
        /// Descriptors found so far. Each type is held once, keyed by its assembly-qualified name.
        /// </summary>
        List<ITargetDescriptor> _targetDescriptors = new List<ITargetDescriptor>();
		bool _bLoadedOnce;

        public ITargetDescriptor[] LoadedTargets
        {
            get { return _targetDescriptors.ToArray(); }
        }

        /// <summary>
        /// Returns the target descriptor if we have it already in our catalog
        /// </summary>
        /// <param name="strName">Target Name</param>
        /// <param name="strFile">The file location it was loaded from</param>
        /// <param name="ver">The version of the descriptor</param>
        public ITargetDescriptor FindDescriptor(string strName, string strFile, int[] ver)
        {
            foreach (ITargetDescriptor td in _targetDescriptors)
            {
                // A match needs both the same name and the same assembly file path.
                if (td.Name == strName && td.GetType().Assembly.Location == strFile)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (ver[i] != td.Version[i])
                            break;
                    }

                    // Returns the first name and file match. The caller must pass at least four
                    // version entries.
                    return td;
                }
            }
            
            return null;
        }
		/// <summary>
		/// Clears the list of Target Descriptors we found
		/// </summary>
		private void Reset()
		{
			_targetDescriptors.Clear();
			_bLoadedOnce = false;
		}

		/// <summary>
		/// Loads all the target descriptors in the local directory
		/// </summary>
		public int LoadLocalTargets()
		{
            if (_bLoadedOnce)
                return 0;

            string strFile = GetType().Assembly.Location;
            if (strFile == null || strFile.Length == 0)
                return 0;

            string strDir = Path.GetDirectoryName(strFile);
            if (strDir == null || strDir.Length == 0)
                return 0;
            
            // Every DLL in this assembly's directory is scanned, this assembly included.
            string[] files = Directory.GetFiles(strDir, "*.dll");

            int ret = 0;
            foreach (string strCurFile in files)
            {
                ret += LoadTargetsInAssembly(strCurFile);
            }
            return ret;
        }

        /// <summary>
        /// Loads all the target decriptors in a given assembly
        /// </summary>
        /// <param name="strCurFile"></param>
        public int LoadTargetsInAssembly(string strCurFile)
        {
            int targets = 0;

            try
            {
                // Any failure while loading the file, reading its types or constructing one ends
                // the scan of that file without an error. Descriptors added before the failure
                // stay, and the count covers only those.
                Assembly asm = Assembly.LoadFrom(strCurFile);
                Type[] types = asm.GetTypes();
                foreach (Type type in types)
                {
                    // Matching is by the interface's simple name, so any interface named
                    // ITargetDescriptor qualifies.
                    Type[] interfaces = type.FindInterfaces(Module.FilterTypeName, "ITargetDescriptor");
                    if (interfaces != null && interfaces.Length > 0)
                    {
                        // The type needs a public parameterless constructor. Without one the
                        // exception ends this file's scan.
                        ITargetDescriptor td = Activator.CreateInstance(type) as ITargetDescriptor;
                        bool bAlreadyFound = false;
                        foreach (ITargetDescriptor found in _targetDescriptors)
                        {
                            // Because of this check, loading the same file again adds nothing and
                            // returns 0.
                            if (found.GetType().AssemblyQualifiedName == td.GetType().AssemblyQualifiedName)
                                bAlreadyFound = true;
                        }
                        if (!bAlreadyFound)
                        {
                            _targetDescriptors.Add(td);
                            targets++;
                        }
                    }
                }

            }
            catch (Exception) {}

            return targets;
        }
    }
}
