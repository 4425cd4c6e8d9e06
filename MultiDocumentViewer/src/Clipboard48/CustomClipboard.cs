using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace Clipboard48
{
    /// <summary>
    /// Saves the virtual files on the clipboard, as a mail program or an archive viewer puts them
    /// there: FILEGROUPDESCRIPTORW names the files and FileContents holds each one's bytes.
    /// </summary>
    public class CustomClipboard
    {
        private const int DescriptorSize = 592;   // FILEDESCRIPTORW
        private const int NameOffset = 72;        // cFileName, 260 wide characters

        /// <summary>
        /// Writes each virtual file into baseFolder and returns "files=" with the names
        /// comma-separated, or "fout: ..." when it can't.
        /// </summary>
        public string SaveClipboardContent(string baseFolder)
        {
            try
            {
                IDataObject data = Clipboard.GetDataObject();
                byte[] descriptor = ReadAll(data?.GetData("FILEGROUPDESCRIPTORW"));
                if (descriptor == null || descriptor.Length < 4)
                {
                    return "fout: geen bestandsbeschrijving in clipboard";
                }
                int count = BitConverter.ToInt32(descriptor, 0);
                List<string> names = new List<string>();
                for (int i = 0; i < count; i++)
                {
                    string name = Encoding.Unicode.GetString(descriptor, 4 + i * DescriptorSize + NameOffset, 520);
                    name = Path.GetFileName(name.Substring(0, Math.Max(0, name.IndexOf('\0'))));
                    byte[] contents = GetFileContents(data, i);
                    if (contents == null)
                    {
                        return "fout: geen inhoud voor " + name;
                    }
                    File.WriteAllBytes(Path.Combine(baseFolder, name), contents);
                    names.Add(name);
                }
                return "files=" + string.Join(",", names);
            }
            catch (Exception e)
            {
                return "fout: " + e.Message;
            }
        }

        /// <summary>
        /// The bytes of file index: asked for by index where the clipboard object is a COM data
        /// object, else the FileContents data (one stream, or one per file).
        /// </summary>
        private static byte[] GetFileContents(IDataObject data, int index)
        {
            if (data is ComTypes.IDataObject com)
            {
                ComTypes.FORMATETC format = new ComTypes.FORMATETC
                {
                    cfFormat = (short)DataFormats.GetFormat("FileContents").Id,
                    dwAspect = ComTypes.DVASPECT.DVASPECT_CONTENT,
                    lindex = index,
                    tymed = ComTypes.TYMED.TYMED_ISTREAM | ComTypes.TYMED.TYMED_HGLOBAL
                };
                try
                {
                    com.GetData(ref format, out ComTypes.STGMEDIUM medium);
                    return ReadMedium(medium);
                }
                catch (NotImplementedException)
                {
                    // Mono's data object has no COM side; its FileContents data is read below.
                }
            }
            object contents = data.GetData("FileContents");
            if (contents is MemoryStream[] streams)
            {
                return index < streams.Length ? ReadAll(streams[index]) : null;
            }
            return index == 0 ? ReadAll(contents) : null;
        }

        private static byte[] ReadMedium(ComTypes.STGMEDIUM medium)
        {
            if (medium.tymed == ComTypes.TYMED.TYMED_ISTREAM)
            {
                ComTypes.IStream stream = (ComTypes.IStream)Marshal.GetObjectForIUnknown(medium.unionmember);
                stream.Stat(out ComTypes.STATSTG stat, 1);
                byte[] bytes = new byte[stat.cbSize];
                stream.Read(bytes, bytes.Length, IntPtr.Zero);
                return bytes;
            }
            return null;
        }

        private static byte[] ReadAll(object data)
        {
            if (data is MemoryStream ms)
            {
                return ms.ToArray();
            }
            if (data is byte[] bytes)
            {
                return bytes;
            }
            return null;
        }
    }
}
