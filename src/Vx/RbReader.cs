/*
 * Parses Ruby Marshal data into a small object model: RbObject for objects and structs, plus
 * RbArray, RbHash, RbInteger, and raw byte arrays for strings. ReadFile reads one root after
 * another until the stream ends, each starting with the 4.8 version header, and ReadEntry picks a
 * reader by each entry's type byte. Kinds the editor does not use are read past and returned as
 * null, or 0 for floats, so the next read still starts on an entry boundary. Integers, arrays and
 * object members record their start and end stream positions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RpgMakerSaveEdit.Vx
{
    // See https://docs.ruby-lang.org/en/master/marshal_rdoc.html

    public class RbReader
    {
        public RbReader(Stream stream)
        {
            Reader = new RbPrimitiveReader(stream);
        }

        public RbPrimitiveReader Reader { get; }

        /// <summary>
        /// Symbols in the order they first appear within the current root; ';' entries refer back
        /// to them by index.
        /// </summary>
        private List<string> Symbols { get; } = new List<string>();

        public object[] ReadFile()
        {
            var roots = new List<object>();
            while (!Reader.AtEof)
            {
                roots.Add(ReadRoot());
                // symbols are scoped to headers
                Symbols.Clear();
            }
            return roots.ToArray();
        }
        
        private object ReadRoot()
        {
            // Every root must begin with the bytes 04 08; anything else throws.
            var header = Reader.ReadBytes(2);
            if (header[0] != 0x04 || header[1] != 0x08)
            {
                throw new System.Exception("Unsupported file format.");
            }
            return ReadEntry();
        }

        private object ReadEntry()
        {
            // The type byte chooses the entry kind, and each branch consumes the whole entry so
            // that the next read begins at the following entry.
            var entryType = (char)Reader.ReadByte();
            switch (entryType)
            {
                case 'o':
                    return ReadObject();
                case 'C':
                case 'e':
                    // 'C' and 'e' wrap a value with a class or module name, which is read and
                    // dropped; the wrapped value is returned.
                    return ReadExtendedObject();
                case 'u':
                    return ReadDumpedObject();
                case 'U':
                    return ReadCustomSerializedObject();
                case 'I':
                    // 'I' is followed by instance variables of the wrapped value, such as a
                    // string's encoding, which are read and discarded.
                    return ReadIVar();
                case 'c':
                case 'm':
                    return ReadClassReference();
                case '[':
                    return ReadArray();
                case '{':
                    return ReadHash();
                case '}':
                    return ReadHashDef();
                case 'S':
                    return ReadStruct();
                case ':':
                    return ReadSymbol();
                case ';':
                    return ReadRecycledSymbol();
                case '"':
                    return ReadString();
                case 'i':
                    return ReadInteger();
                case 'l':
                    return ReadBigNum();
                case 'f':
                    return ReadFloat();
                case '@':
                    // An object link returns null rather than the object it refers to.
                    return ReadPointer();
                case 'T':
                    return true;
                case 'F':
                    return false;
                case '0':
                    return null;
                default:
                    throw new NotSupportedException($"Can not handle {entryType} type.");
            }
        }

        private object ReadInteger()
        {
            // Subtracting one includes the 'i' byte that ReadEntry already consumed, so the range
            // covers the whole entry; for example, 'i' at 100 with one value byte gives 100 to
            // 102.
            var start = Reader.Position - 1;
            var intValue = Reader.ReadInteger();
            var end = Reader.Position;
            return new RbInteger(intValue, start, end);
        }

        private object? ReadBigNum() // integers too large for normal fixnum(int) type
        {
            // Sign byte, then the length counted in 16-bit words, so size*2 bytes are skipped and
            // the value becomes null.
            Reader.ReadByte();
            var size = Reader.ReadInteger();

            Reader.Skip(size * 2);
            return null;
        }

        private object ReadFloat()
        {
            // looks like there are both versions where floats ("d") are stored with and without the CRC
            // not handling it as it would require data_length to somehow be included in reading instructions
            var length = Reader.ReadInteger();
            // The float's text is skipped whole, and every float reads as 0.
            Reader.Skip(length);
            return 0;
        }

        private byte[] ReadString()
        {
            // Returns the raw bytes; RbObject.TryGetString decodes them as UTF-8 when a member is
            // read as text.
            var size = Reader.ReadInteger();
            return Reader.ReadBytes(size);
        }

        private RbObject ReadObject()
        {
            var className = ReadFullSymbol();
            RbObject obj = new RbObject(className);
            var size = Reader.ReadInteger();
            for (var i = 0; i < size; ++i)
            {
                var memberName = ReadFullSymbol();
                // The start is the member value's type byte, matching the ranges that ReadInteger
                // and ReadArray record.
                var startPosition = Reader.Position;
                var value = ReadEntry();
                var endPosition = Reader.Position;
                // RbObject.Add uses Dictionary.Add, so a member name that appears twice throws
                // ArgumentException.
                obj.Add(memberName, value, new Offset(startPosition, endPosition));
            }
            return obj;
        }

        private object? ReadExtendedObject()
        {
            // The name symbol is read so that it still takes its place in the symbol table for
            // later ';' references.
            ReadFullSymbol();
            return ReadEntry();
        }
        
        private object? ReadIVar()
        {
            var decoratedObject = ReadEntry();
            // Each extra variable is a symbol key followed by a value, so two entries are read per
            // count.
            var numMetaVars = Reader.ReadInteger();
            for (var i = 0; i < numMetaVars; ++i)
            {
                ReadEntry();
                ReadEntry();
            }
            return decoratedObject;
        }
        
        private object? ReadDumpedObject()
        {
            ReadFullSymbol();
            var size = Reader.ReadInteger();
            // 'u' holds a class symbol, then a length-prefixed byte dump that is skipped.
            Reader.Skip(size);
            return null;
        }

        private object? ReadCustomSerializedObject()
        {
            // 'U' holds a class symbol, then one entry with the object's data; both are read and
            // discarded.
            ReadFullSymbol();
            ReadEntry();
            return null;
        }

        private RbArray ReadArray()
        {
            var start = Reader.Position - 1;
            var size = Reader.ReadInteger();
            // A negative size read from the stream makes this allocation throw OverflowException.
            var elements = new object?[size];
            for (var i = 0; i < size; ++i)
            {
                elements[i] = ReadEntry();
            }
            var end = Reader.Position;
            return new RbArray(elements, start, end);
        }

        private RbHash ReadHash()
        {
            // No byte ranges are recorded for hashes or their entries.
            var size = Reader.ReadInteger();
            var kvPairs = new KeyValuePair<object?, object?>[size];
            for (var i = 0; i < size; ++i)
            {
                var key = ReadEntry();
                var value = ReadEntry();
                kvPairs[i] = new KeyValuePair<object?, object?>(key, value);
            }
            return new RbHash(kvPairs);
        }

        private RbHash ReadHashDef()
        {
            var hash = ReadHash();
            // A '}' hash is followed by its default value, which is read and dropped.
            ReadEntry();
            return hash;
        }

        private RbObject ReadStruct()
        {
            // Same layout as 'o': a class symbol, a member count, then name and value pairs with
            // their ranges.
            var className = ReadFullSymbol();
            var obj = new RbObject(className);
            var size = Reader.ReadInteger();
            for (var i = 0; i < size; ++i)
            {
                var memberName = ReadFullSymbol();
                var startPosition = Reader.Position;
                var value = ReadEntry();
                var endPosition = Reader.Position;
                obj.Add(memberName, value, new Offset(startPosition, endPosition));
            }
            return obj;
        }

        private string ReadFullSymbol()
        {
            // A symbol position must hold ':' for a new symbol or ';' for a back-reference;
            // anything else throws.
            var symbolType = (char)Reader.ReadByte();
            switch (symbolType)
            {
                case ':':
                    return ReadSymbol();
                case ';':
                    return ReadRecycledSymbol();
                default:
                    throw new System.Exception("Expected a symbol.");
            }
        }

        private string ReadSymbol()
        {
            var len = Reader.ReadInteger();
            var symbolBytes = Reader.ReadBytes(len);
            // We use UTF8 encoding because that's what RPG Maker VX/ACE use.
            var readString = Encoding.Utf8.GetString(symbolBytes);
            // Every new symbol is appended, so its index matches later ';' references; for
            // example, the third symbol read in a root is referenced as ';' with index 2.
            Symbols.Add(readString);
            return readString;
        }

        private string ReadRecycledSymbol()
        {
            var index = Reader.ReadInteger();
            // An index beyond the symbols read so far in this root throws
            // ArgumentOutOfRangeException.
            return Symbols[index];
        }

        private string? ReadClassReference()
        {
            // A class or module name here is length-prefixed text, not a symbol, so it is skipped
            // without entering the symbol table.
            var classLength = Reader.ReadInteger();
            Reader.Skip(classLength);
            return null;
        }

        private object? ReadPointer()
        {
            // The link's index is read and discarded.
            Reader.ReadInteger();
            return null;
        }
    }
}
