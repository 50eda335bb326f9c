/*
 * Recognizes identity card images through a native OCR library. GetIdOcrData decodes base64 text,
 * re-encodes it as JPEG into a uniquely named file in the application's bin folder, and passes
 * that path to GetOcrData. GetOcrData calls isRecogCardIDFile and copies matching field name and
 * value slots from the fixed-size CARDID_DATA struct into a CardResult. Both methods swallow
 * exceptions, so a failure comes back as a CardResult with Recoged false and default values.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace OCRWebService
{
    public class Service : IService
    {
        /// <summary>
        /// Matches a native rectangle of four unsigned edges. The constructor turns position and
        /// size into edges; for example, (10, 20, 100, 50) gives right 110 and bottom 70.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct _RECT
        {
            private uint left;
            private uint top;
            private uint right;
            private uint bottom;

            public _RECT(uint x, uint y, uint w, uint h)
            {
                left = x;
                top = y;
                right = x + w;
                bottom = y + h;
            }
        }

        /// <summary>
        /// Pack = 1 removes padding, so nFieldNum follows the 2-byte wType directly. Every
        /// SizeConst must equal the native array length, or the marshaled fields shift. Names
        /// occupy 20 slots of 30 characters (600) and values 20 slots of 50 characters (1000),
        /// which is how ConvUshortArrayToStr slices them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct CARDID_DATA
        {
            public ushort wType;	// 身份证 OR 武警证
            public uint nFieldNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public uint[] nCharNum;
            // 卡上的字段
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 600)]
            public ushort[] FieldName;
            // 字段中的文字属性 0 = 中文, 1=数字或字母, 2=混合字符, 100+ = 未知字符
            //	Ex. FieldLang[0]=2, FieldLang[1]=3, FieldLang[2]=2, FieldLang[3]=2, FieldLang[4]=2
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public uint[] FieldLang;
            // 字段的值
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
            public ushort[] FieldValue;
            // 返回用具体哪一帧的图像识别，左上角坐标和图像宽、高 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public _RECT[] FieldRect;
            /// <summary>
            /// The argument is not read; the constructor allocates every array at its declared
            /// SizeConst.
            /// </summary>
            public CARDID_DATA(int e)
            {
                wType = 0;
                nFieldNum = 0;
                nCharNum = new uint[20];
                FieldName = new ushort[600];
                FieldLang = new uint[20];
                FieldValue = new ushort[1000];
                FieldRect = new _RECT[20];
            }
        }

        /// <summary>
        /// Takes the image path as a wide string and fills pResult in place; GetOcrData treats a
        /// return value above zero as success.
        /// </summary>
        [DllImport("ChCardOCR.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int isRecogCardIDFile([MarshalAs(UnmanagedType.LPWStr)]string filename, ref CARDID_DATA pResult);

        /// <summary>
        /// This variant takes an image buffer pointer and a byte size instead of a path, and uses
        /// StdCall.
        /// </summary>
        [DllImport("ChCardOCR.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int isRecogCardIDDib(System.IntPtr pImg, int imgSize, ref CARDID_DATA pResult);

        public string TestService(string value)
        {
            return string.Format("You entered: {0}", value);
        }

        public CardResult GetIdOcrData(string base64Image)
        {
            CardResult result = new CardResult();
            result.Recoged = false;
            // SetCurrentDirectory below changes the directory for the whole process, not only for
            // this request.
            var curPath = HostingEnvironment.ApplicationPhysicalPath + "\\bin";

            Directory.SetCurrentDirectory(curPath);
            try
            {
                // Combining the thread id with the current tick count keeps file names of
                // concurrent requests on different threads apart.
                var fileName = Thread.CurrentThread.ManagedThreadId + "_" + DateTime.Now.Ticks.ToString() + ".jpg";
                string fileSavePath = curPath + "\\" + fileName;

                // Invalid base64 throws FormatException here, and the catch then returns the
                // default result.
                var bytes = Convert.FromBase64String(base64Image);
                //base64 convert to image and save to file
                using (var ms = new MemoryStream(bytes, 0, bytes.Length))
                {
                    ms.Write(bytes, 0, bytes.Length);
                    // Rewinds after the write so Image.FromStream reads from the first byte.
                    ms.Position = 0;
                    // Throws ArgumentException when the bytes are not a decodable image; any
                    // readable format is re-saved as JPEG below.
                    Image image = Image.FromStream(ms, true);
                    using (var oms = new MemoryStream())
                    {
                        using (var fs = File.Open(fileSavePath, FileMode.OpenOrCreate))
                        {
                            // Encodes into memory first, then writes the finished bytes to the
                            // file.
                            image.Save(oms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            byte[] imageBytes = oms.ToArray();
                            fs.Write(imageBytes, 0, imageBytes.Length);
                        }
                    }
                    image.Dispose();

                    //sleep for avoid io block
                    Thread.Sleep(100);
                    //call function and get result
                    result = GetOcrData(fileSavePath);
                }

                Thread.Sleep(100);
                // This line is reached only when nothing above threw; on the exception path the
                // file is left in place.
                File.Delete(fileSavePath);
            }
            catch (Exception)
            {
            }
            // After an exception, this is the constructor default: Recoged false, CardType -1 and
            // empty strings.
            return result;
        }

        private CardResult GetOcrData(string filePath)
        {
            CardResult result = new CardResult();
            try
            {
                CARDID_DATA pResult = new CARDID_DATA();
                // A return value of zero or below leaves result at its defaults, including Recoged
                // false.
                int recAnaState = isRecogCardIDFile(filePath, ref pResult);
                if (recAnaState > 0)
                {
                    //OCR ok
                    result.Recoged = true;
                    // Recoged is already true at this point, so a wType other than 0 or 1 returns
                    // a recognized result with CardType -1 and no fields.
                    if (pResult.wType == 0)
                    {
                        //china card 
                        result.CardType = 0;
                        // Name slot i and value slot i describe the same field; an empty name ends
                        // the scan before nFieldNum is reached.
                        for (int i = 0; i < pResult.nFieldNum; i++)
                        {
                            var fieldName = this.ConvUshortArrayToStr(i, 60, pResult.FieldName);
                            if (string.IsNullOrEmpty(fieldName))
                            {
                                //to the end
                                break;
                            }
                            // Matching is exact and case-sensitive, and any other name is skipped.
                            switch (fieldName)
                            {
                                case "Police Unit":
                                    result.PoliceUnit = this.ConvUshortArrayToStr(i, 100, pResult.FieldValue);
                                    break;
                                case "Valid Date":
                                    result.ValidDate = this.ConvUshortArrayToStr(i, 100, pResult.FieldValue);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else if (pResult.wType == 1)
                    {
                        //etc card
                        result.CardType = 1;
                        // This is the same scan as the type 0 branch, but it maps the six personal
                        // fields instead.
                        for (int i = 0; i < pResult.nFieldNum; i++)
                        {
                            var fieldName = this.ConvUshortArrayToStr(i, 60, pResult.FieldName);
                            if (string.IsNullOrEmpty(fieldName))
                            {
                                //to the end
                                break;
                            }
                            switch (fieldName)
                            {
                                case "Name":
                                    result.Name = this.ConvUshortArrayToStr(i, 100, pResult.FieldValue);
                                    break;
                                case "Sex":
                                    result.Sex = this.ConvUshortArrayToStr(i, 100, pResult.FieldValue);
                                    break;
                                case "Nation":
                                    result.Nation = this.ConvUshortArrayToStr(i, 100, pResult.FieldValue);
                                    break;
                                case "BirthDay":
                                    result.Birthday = this.ConvUshortArrayToStr(i, 100, pResult.FieldValue);
                                    break;
                                case "Address":
                                    result.Address = this.ConvUshortArrayToStr(i, 100, pResult.FieldValue);
                                    break;
                                case "CardID":
                                    result.CardId = this.ConvUshortArrayToStr(i, 100, pResult.FieldValue);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// size is a byte count, and index selects a slot of size bytes. With index 2 and size 60,
        /// BlockCopy reads bytes 120 to 179 of the ushort array (30 UTF-16 characters) into a
        /// 120-byte buffer whose last 60 bytes stay zero. Decoding that buffer and trimming NUL
        /// from both ends yields the text. An index past the array end throws ArgumentException,
        /// which GetOcrData catches.
        /// </summary>
        private string ConvUshortArrayToStr(int index, int size, ushort[] array)
        {
            byte[] buffer = new byte[size * 2];
            //ushort to byte[]
            Buffer.BlockCopy(array, size * index, buffer, 0, size);
            //get str
            var str = UnicodeEncoding.Unicode.GetString(buffer);
            return str.Trim(new char[] { '\0' });
        }

        /// <summary>
        /// Uses a fixed 60-byte slot. It gives the same result as the sized overload with size 60,
        /// because that overload's extra zero bytes are trimmed anyway.
        /// </summary>
        private string ConvUshortArrayToStr(int index, ushort[] array)
        {
            byte[] buffer = new byte[60];
            //ushort to byte[]
            Buffer.BlockCopy(array, 60 * index, buffer, 0, buffer.Length);
            //get str
            var str = UnicodeEncoding.Unicode.GetString(buffer);
            return str.Trim(new char[]{'\0'});
        }
    }
}
