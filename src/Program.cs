/*
 * Starts the Windows Forms app with a Main form for one platform version. Amiga is the default;
 * the first command-line argument "-Atari" switches to Atari.
 */
using System;
using System.Windows.Forms;

namespace Speedball2
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            VersionEnum version = VersionEnum.Amiga;
            // Index 0 holds the program path, so args[1] is the first user argument. Any value
            // other than the two flags leaves Amiga.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
                if (args[1] == "-Atari")
                    version = VersionEnum.Atari;
                else if (args[1] == "-Amiga")
                    version = VersionEnum.Amiga;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main(version));
        }

        static byte[] ExtractIlbm(byte[] bytes, int address)
        {
            // Throws unless the value at address equals the fixed marker. Otherwise it returns
            // size+8 bytes from address: the two header values at address and address+4, then size
            // bytes of data.
            long code = ExtensionByte.ReadLong(bytes, address);
            if (code != 1179603533)
                throw new Exception();
            int size = (int)ExtensionByte.ReadLong(bytes, address + 4);
            return ExtensionByte.Extract(bytes, address, size + 8);
        }
    }
}
