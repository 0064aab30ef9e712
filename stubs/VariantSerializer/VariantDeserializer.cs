// Replacement for the outside serializer library of this namespace, which cannot be had here.
// It is written from what src/ needs of it: each value goes out as a type tag and its data, so the
// reader knows where the value ends (a frame carries no payload length). Null, the VARIANT value
// types and arrays of them (object[] elements carry their own type) round-trip with their .NET
// type; only VariantDeserializerEx carries arrays of more than one rank.
namespace ORiN2.CAO.Provider.Utility
{
    using System;
    using System.IO;
    using System.Text;

    public static class VariantDeserializer
    {
        public static void Serialize(Stream st, object obj)
        {
            VariantCodec.Serialize(st, obj, false);
        }

        public static object Deserialize(Stream st)
        {
            return VariantCodec.Deserialize(st, false);
        }
    }

    public static class VariantDeserializerEx
    {
        public static void Serialize(Stream st, object obj)
        {
            VariantCodec.Serialize(st, obj, true);
        }

        public static object Deserialize(Stream st)
        {
            return VariantCodec.Deserialize(st, true);
        }
    }

    internal static class VariantCodec
    {
        private const byte NullTag = 0;
        private const byte ObjectTag = 99;
        private const byte ArrayTag = 100;

        /// <summary>
        /// A value's tag is its type's position here plus one; ObjectTag stands only as the element
        /// type of an object[].
        /// </summary>
        private static readonly Type[] Types = {
            typeof(bool), typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(float), typeof(double), typeof(string), typeof(DateTime), typeof(decimal),
        };

        public static void Serialize(Stream st, object obj, bool multiRank)
        {
            // Written in one piece, so a frame's payload does not go out in many small writes.
            using (var buffer = new MemoryStream())
            {
                Write(new BinaryWriter(buffer, Encoding.UTF8), obj, multiRank);
                buffer.WriteTo(st);
            }
        }

        /// <summary>
        /// BinaryReader reads exactly the bytes of each value, so nothing past the value is taken
        /// from the stream.
        /// </summary>
        public static object Deserialize(Stream st, bool multiRank)
        {
            return Read(new BinaryReader(st, Encoding.UTF8), multiRank);
        }

        private static byte TagOf(Type type)
        {
            int index = Array.IndexOf(Types, type);
            if (index < 0)
            {
                throw new NotSupportedException("Type " + type + " is not a VARIANT type.");
            }
            return (byte)(index + 1);
        }

        private static Type TypeOf(byte tag)
        {
            if (tag == NullTag || tag > Types.Length)
            {
                throw new NotSupportedException("Unknown type tag " + tag + ".");
            }
            return Types[tag - 1];
        }

        private static void CheckRank(int rank, bool multiRank)
        {
            if (rank > 1 && !multiRank)
            {
                throw new NotSupportedException("Multi-rank arrays need VariantDeserializerEx.");
            }
        }

        private static void Write(BinaryWriter w, object obj, bool multiRank)
        {
            var array = obj as Array;
            if (obj == null)
            {
                w.Write(NullTag);
            }
            else if (array != null)
            {
                CheckRank(array.Rank, multiRank);
                var elementType = array.GetType().GetElementType();
                w.Write(ArrayTag);
                w.Write(elementType == typeof(object) ? ObjectTag : TagOf(elementType));
                w.Write((byte)array.Rank);
                for (int d = 0; d < array.Rank; d++)
                {
                    w.Write(array.GetLength(d));
                }
                // Enumerates every rank in row-major order, the order ReadArray fills them in.
                foreach (object element in array)
                {
                    Write(w, element, multiRank);
                }
            }
            else
            {
                w.Write(TagOf(obj.GetType()));
                switch (obj)
                {
                    case bool v: w.Write(v); break;
                    case sbyte v: w.Write(v); break;
                    case byte v: w.Write(v); break;
                    case short v: w.Write(v); break;
                    case ushort v: w.Write(v); break;
                    case int v: w.Write(v); break;
                    case uint v: w.Write(v); break;
                    case float v: w.Write(v); break;
                    case double v: w.Write(v); break;
                    case string v: w.Write(v); break;
                    case DateTime v: w.Write(v.ToBinary()); break;
                    case decimal v: w.Write(v); break;
                }
            }
        }

        private static object Read(BinaryReader r, bool multiRank)
        {
            byte tag = r.ReadByte();
            if (tag == NullTag)
            {
                return null;
            }
            if (tag == ArrayTag)
            {
                return ReadArray(r, multiRank);
            }
            switch (Type.GetTypeCode(TypeOf(tag)))
            {
                case TypeCode.Boolean: return r.ReadBoolean();
                case TypeCode.SByte: return r.ReadSByte();
                case TypeCode.Byte: return r.ReadByte();
                case TypeCode.Int16: return r.ReadInt16();
                case TypeCode.UInt16: return r.ReadUInt16();
                case TypeCode.Int32: return r.ReadInt32();
                case TypeCode.UInt32: return r.ReadUInt32();
                case TypeCode.Single: return r.ReadSingle();
                case TypeCode.Double: return r.ReadDouble();
                case TypeCode.String: return r.ReadString();
                case TypeCode.DateTime: return DateTime.FromBinary(r.ReadInt64());
                default: return r.ReadDecimal();
            }
        }

        private static Array ReadArray(BinaryReader r, bool multiRank)
        {
            byte elementTag = r.ReadByte();
            var elementType = elementTag == ObjectTag ? typeof(object) : TypeOf(elementTag);
            int rank = r.ReadByte();
            CheckRank(rank, multiRank);
            var lengths = new int[rank];
            int count = 1;
            for (int d = 0; d < rank; d++)
            {
                lengths[d] = r.ReadInt32();
                count *= lengths[d];
            }
            var array = Array.CreateInstance(elementType, lengths);
            var index = new int[rank];
            for (int n = 0; n < count; n++)
            {
                array.SetValue(Read(r, multiRank), index);
                // Steps the index in row-major order: the last rank moves fastest.
                for (int d = rank - 1; d >= 0 && ++index[d] == lengths[d]; d--)
                {
                    index[d] = 0;
                }
            }
            return array;
        }
    }
}
