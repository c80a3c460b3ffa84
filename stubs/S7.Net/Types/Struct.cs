// Stand-in for S7.Net.Types.Struct of S7netplus, which the package registry here does not serve:
// converts a struct of Int16 and Int32 fields to and from the PLC's bytes, big-endian and in field
// order, with no gaps between fields.
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Reflection;

namespace S7.Net.Types
{
    public static class Struct
    {
        private static FieldInfo[] Fields(Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken).ToArray();
        }

        private static int Size(Type fieldType)
        {
            if (fieldType == typeof(short)) return 2;
            if (fieldType == typeof(int)) return 4;
            // Only Int16 and Int32 fields are sized in this stub, and any other field type throws
            // here; the Struct class of S7netplus also converts other field types, such as bool,
            // byte and float.
            throw new NotSupportedException("field type " + fieldType);
        }

        public static int GetStructSize(Type structType)
        {
            return Fields(structType).Sum(f => Size(f.FieldType));
        }

        public static object FromBytes(Type structType, byte[] bytes)
        {
            if (bytes == null || bytes.Length < GetStructSize(structType))
            {
                return null;
            }
            object value = Activator.CreateInstance(structType);
            int pos = 0;
            foreach (FieldInfo field in Fields(structType))
            {
                if (field.FieldType == typeof(short))
                    field.SetValue(value, BinaryPrimitives.ReadInt16BigEndian(bytes.AsSpan(pos)));
                else
                    field.SetValue(value, BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(pos)));
                pos += Size(field.FieldType);
            }
            return value;
        }

        public static byte[] ToBytes(object structValue)
        {
            byte[] bytes = new byte[GetStructSize(structValue.GetType())];
            int pos = 0;
            foreach (FieldInfo field in Fields(structValue.GetType()))
            {
                if (field.FieldType == typeof(short))
                    BinaryPrimitives.WriteInt16BigEndian(bytes.AsSpan(pos), (short)field.GetValue(structValue));
                else
                    BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(pos), (int)field.GetValue(structValue));
                pos += Size(field.FieldType);
            }
            return bytes;
        }
    }
}
