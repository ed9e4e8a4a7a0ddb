/*
 * An 18-byte record: a Person read from the first 14 bytes, then two more words read at 14 and 16
 * bytes in.
 */
namespace Speedball2
{
    public class Star
    {
        public Star(byte[] bytes, int offset)
        {
            _offset = offset;
            _person = new Person(bytes, offset);
            offset += Person.Size;
            _field_E = bytes.ReadWord(offset);
            offset += 2;
            _field_10 = bytes.ReadWord(offset);
        }

        public int _offset;
        public Person _person;
        public int _field_E;
        public int _field_10;

        public static int Size { get { return 18; } }
    }
}
