/*
 * Reads a 14-byte person record from a byte image. The record holds a pointer to an attributes
 * block, a pointer to a name string, a word id and a signed info position. The attributes pointer
 * is resolved once into a table type and an index, so later lookups go through a Match instead of
 * the raw address. CopySubstituteTo moves the id, name and eight attribute values onto another
 * person. The destination keeps its own attribute slot, offset and position.
 */
using System.Drawing;

namespace Speedball2
{
    public class Person
    {
        public Person(
                      byte[] bytes,
                      int offset
                     )
        {
            _offset = offset;
            _pAttributes = (int)bytes.ReadLong(offset);
            // The base address of the table the pointer falls in is returned, and the table type
            // comes back through the out parameter. The index is the byte distance from that base
            // divided by the record size.
            int attributesBaseAddress = Attributes.GetAttributesBaseAddress(_pAttributes, out _personAttributesType);
            _personAttributesIndex = (_pAttributes - attributesBaseAddress) / Attributes.Size;
            offset += 4;
            int stringNameAddr = (int)bytes.ReadLong(offset);
            // The name pointer is a machine RAM address, so it is converted to a disk offset
            // before the string is read.
            _name = bytes.ReadString(Game.AtariRamToDisk(stringNameAddr));
            offset += 4;
            _id = bytes.ReadWord(offset);
            offset += 2;
            _infoXY = new Point(
                                bytes.ReadWordSigned(offset),
                                bytes.ReadWordSigned(offset + 2)
                               );
            offset += 4;
        }

        public void CopySubstituteTo(
                                     Match match,
                                     Person personDst
                                    )
        {
            personDst._id = _id;
            personDst._name = _name;
            Attributes attributesSrc = GetPersonAttributes(match);
            // Both records come from the same match, so the values are copied into that match's
            // attribute records.
            Attributes attributesDst = personDst.GetPersonAttributes(match);
            attributesDst._agr = attributesSrc._agr;
            attributesDst._att = attributesSrc._att;
            attributesDst._def = attributesSrc._def;
            attributesDst._spd = attributesSrc._spd;
            attributesDst._thr = attributesSrc._thr;
            attributesDst._pow = attributesSrc._pow;
            attributesDst._sta = attributesSrc._sta;
            attributesDst._int = attributesSrc._int;
        }

        public Attributes GetPersonAttributes(Match match)
        {
            return match.GetPersonAttributes(_personAttributesIndex, _personAttributesType);
        }

        public int _offset;
        public int _pAttributes;
        public int _personAttributesIndex;
        public AttributesTypeEnum _personAttributesType;
        public string _name;
        public int _id;
        public Point _infoXY;

        /// <summary>
        /// Matches the bytes the constructor consumes: 4 + 4 + 2 + 2 + 2 = 14.
        /// </summary>
        public static int Size { get { return 14; } }
    }
}
