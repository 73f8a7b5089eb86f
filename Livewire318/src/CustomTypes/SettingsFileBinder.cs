/*
 * Lets BinaryFormatter create only the settings types (Livewire318.CustomTypes) when it reads a .lsf
 * file, so a settings file received from elsewhere can hold settings and nothing else. Files written
 * by the program read as before; any other type in a file ends the import with a
 * SerializationException, as BinaryFormatter also throws for a type not marked [Serializable].
 */
using System;
using System.Runtime.Serialization;

namespace Livewire318.CustomTypes
{
    public class SettingsFileBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = typeof(DetectorSettingsAll).Assembly.GetType(typeName);
            if (type == null || type.Namespace != typeof(DetectorSettingsAll).Namespace)
            {
                throw new SerializationException(String.Format("{0} is not a settings type.", typeName));
            }
            return type;
        }
    }
}
