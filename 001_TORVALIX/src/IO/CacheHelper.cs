/*
 * Saves objects to files with BinaryFormatter and reads them back; during reads,
 * AssemblySerializationBinder resolves each stored type by full name against this assembly's own
 * types.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Reflection;

namespace TORVALIX.IO
{
    public static class CacheHelper
    {
        #region Static
        /// <summary>
        /// Created once and reused for every read; only the executing assembly is searched.
        /// </summary>
        private static AssemblySerializationBinder binder = 
            new AssemblySerializationBinder(new Assembly[] { Assembly.GetExecutingAssembly() });                        
        #endregion

        #region Methods

        /// <summary>
        /// A null object writes nothing; otherwise missing parent directories are created and any
        /// existing file is overwritten. Exceptions from writing reach the caller.
        /// </summary>
        public static void SerializeObject(object o, string path)
        {
            if (o != null)
            {
                string directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);
                using (FileStream fileStream = File.Open(path, FileMode.Create))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(fileStream, o);
                    fileStream.Flush();
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Returns null both when the file is missing and when reading fails; the failure is logged
        /// instead of thrown, so callers cannot tell the two apart.
        /// </summary>
        public static Object DeserializeObject(string path)
        {
            Object o = null;
            if (File.Exists(path))
            {
                try
                {
                    using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var formatter = new BinaryFormatter();
                        formatter.Binder = binder;
                        o = formatter.Deserialize(fileStream);
                        fileStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    Diagnostics.LogHelper.WriteToLog(ex);
                }
            }
            return o;
        }
        #endregion
    }

    #region serialization
    public class AssemblySerializationBinder : SerializationBinder
    {
        Assembly[] availableAssemblies;

        public AssemblySerializationBinder(Assembly[] availableAssemblies)
            : base()
        {
            this.availableAssemblies = availableAssemblies;
        }

        /// <summary>
        /// The assembly name is ignored, and typeName must equal a type's FullName; GetTypes is
        /// called on every lookup, and null is returned when nothing matches.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            for (int i = 0; i < availableAssemblies.Length; i++)
            {
                Type[] types = availableAssemblies[i].GetTypes();
                for (int j = 0; j < types.Length; j++)
                {
                    if (types[j].FullName == typeName)
                        return types[j];
                }
            }
            return null;
        }
    }
    #endregion
}
