using System;
using System.IO;

namespace Melvezo
{
    public class SerializeHelper
    {
        public static void Serialize( BinaryWriter bw, Type type )
        {
            bw.Write( type.FullName );
        }

        public static void Deserialize( BinaryReader br, out Type type )
        {
            string temp = br.ReadString();
            // Type.GetType with a full name but no assembly name resolves only types in the
            // calling assembly or mscorlib; otherwise the loaded assemblies are searched.
            type = Type.GetType( temp );
            if( type == null )
            {
                foreach( var asm in AppDomain.CurrentDomain.GetAssemblies() )
                {
                    type = asm.GetType( temp );
                    if( type != null )
                        break;
                }
            }
        }
    }

}
