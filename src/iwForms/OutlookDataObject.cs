using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace iwForms
{
    /// <summary>
    /// The data of items dragged out of Outlook (mails, attachments). Outlook describes them in a
    /// FileGroupDescriptor(W) stream; this object gives that format as the names of the items
    /// (string[]) and passes every other format to the dragged data as it is.
    /// </summary>
    public class OutlookDataObject : IDataObject
    {
        private const int DescriptorSizeW = 592;
        private const int DescriptorSizeA = 332;
        private const int FileNameOffset = 72;
        private readonly IDataObject _data;

        private OutlookDataObject(IDataObject data)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public static IDataObject CreateInstance(IDataObject data) => new OutlookDataObject(data);

        public object GetData(string format)
        {
            bool unicode = format == "FileGroupDescriptorW";
            if (unicode || format == "FileGroupDescriptor")
            {
                return _data.GetData(format) is MemoryStream stream ? ReadFileNames(stream, unicode) : null;
            }
            return _data.GetData(format);
        }

        /// <summary>
        /// The names in a FILEGROUPDESCRIPTOR: a count, then one FILEDESCRIPTOR a file, whose name
        /// (260 characters) ends each descriptor.
        /// </summary>
        private static string[] ReadFileNames(MemoryStream stream, bool unicode)
        {
            byte[] bytes = stream.ToArray();
            if (bytes.Length < 4)
            {
                return null;
            }
            int count = BitConverter.ToInt32(bytes, 0);
            int size = unicode ? DescriptorSizeW : DescriptorSizeA;
            var names = new string[Math.Max(0, Math.Min(count, (bytes.Length - 4) / size))];
            for (int i = 0; i < names.Length; i++)
            {
                int start = 4 + i * size + FileNameOffset;
                string name = unicode
                    ? Encoding.Unicode.GetString(bytes, start, size - FileNameOffset)
                    : Encoding.Default.GetString(bytes, start, size - FileNameOffset);
                int end = name.IndexOf('\0');
                names[i] = end < 0 ? name : name.Substring(0, end);
            }
            return names;
        }

        public object GetData(string format, bool autoConvert) => autoConvert ? GetData(format) : _data.GetData(format, false);

        public object GetData(Type format) => _data.GetData(format);

        public bool GetDataPresent(string format) => _data.GetDataPresent(format);

        public bool GetDataPresent(string format, bool autoConvert) => _data.GetDataPresent(format, autoConvert);

        public bool GetDataPresent(Type format) => _data.GetDataPresent(format);

        public string[] GetFormats() => _data.GetFormats();

        public string[] GetFormats(bool autoConvert) => _data.GetFormats(autoConvert);

        public void SetData(object data) => _data.SetData(data);

        public void SetData(string format, object data) => _data.SetData(format, data);

        public void SetData(string format, bool autoConvert, object data) => _data.SetData(format, autoConvert, data);

        public void SetData(Type format, object data) => _data.SetData(format, data);
    }
}
