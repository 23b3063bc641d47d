/*
 * Reads a JPEG stream section by section and, for an Exif APP1 section, walks its TIFF-style
 * directory to the GPS sub-directory and stores latitude, longitude, altitude and their reference
 * letters in ImageInfo. ProcessFile drives ReadJpegSections, which uses seekMarker, then
 * process_EXIF, ProcessExifDir, processTagGpsInfo and ProcessGpsInfo. The shared exifSection holds
 * the current section's bytes, starting with its two length bytes. isBigEndian, set in
 * process_EXIF, steers every multi-byte read, so it must be set before any directory is parsed.
 * Malformed data raises Exception, and the DigestResult properties format the stored values as
 * degrees, minutes and seconds.
 */
using System;
using System.Linq;
using System.IO;


namespace SilverlightGPSInfo001
{
    /// <summary>
    /// このクラスはjhead.dllを参考に，C#のJpegGpsへ移植したものです．
    /// GPSの座標をjpeg画像から読み取ります．
    /// </summary>
    public class JpegGps
    {
        enum formats {
            FMT_BYTE = 1, 
            FMT_STRING = 2,
            FMT_USHORT = 3, 
            FMT_ULONG = 4,
            FMT_URATIONAL = 5, 
            FMT_SBYTE = 6,
            FMT_UNDEFINED = 7,
            FMT_SSHORT = 8, 
            FMT_SLONG = 9,
            FMT_SRATIONAL = 10,
            FMT_SINGLE = 11,
            FMT_DOUBLE = 12 
        }

        /// <summary>
        /// Indexed by the format code, so slot 0 is unused; e.g. code 5 (unsigned rational) is 8
        /// bytes: numerator plus denominator.
        /// </summary>
        int[] bytesPerFormat = new int[] { 
            0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8
        };

        enum markers {
            M_SOI=0xD8, M_SOS=0xDA, M_EXIF=0xE1
        }

        enum tags {
            TAG_MAKER_NOTE=0x927C, TAG_GPSINFO=0x8825,
            TAG_GPS_LAT_REF=1, TAG_GPS_LAT=2,
            TAG_GPS_LONG_REF=3, TAG_GPS_LONG=4,
            TAG_GPS_ALT_REF=5, TAG_GPS_ALT=6
        }

        bool isBigEndian;
        byte[] exifSection;

        /// <summary>
        /// Bytes 0x12,0x34 give 0x1234 big-endian and 0x3412 little-endian.
        /// </summary>
        int get16u(byte[] Short, int offset) {
            if(isBigEndian) {
                return Short[offset] << 8 | Short[offset+1];
            } else {
                return Short[offset+1] << 8 | Short[offset];
            }
        }

        /// <summary>
        /// A top byte of 0x80 or more yields a negative int; get32u reinterprets the same bits as
        /// unsigned.
        /// </summary>
        int get32s(byte[] Long, int offset) {
            if(isBigEndian) {
                return Long[offset] << 24 |
                    Long[offset+1] << 16 |
                    Long[offset+2] << 8 |
                    Long[offset+3];
            } else {
                return Long[offset+3] << 24 |
                    Long[offset+2] << 16 |
                    Long[offset+1] << 8 |
                    Long[offset];
            }
        }

        uint get32u(byte[] Long, int offset) {
            return (uint)get32s(Long, offset);
        }

        /// <summary>
        /// A directory is a 2-byte entry count followed by 12-byte entries (tag 2, format 2, count
        /// 4, value-or-offset 4); Start 100, Entry 3 gives 138.
        /// </summary>
        int calcDirEntryOffset(int Start, int Entry)
        {
            return Start + 2 + 12 * Entry;
        }

        /// <summary>
        /// Excludes the unused slot 0, giving 12, the highest valid format code.
        /// </summary>
        int numberOfFormats {
            get {
                return bytesPerFormat.Length - 1;
            }
        }

        /// <summary>
        /// Both rational kinds read numerator and denominator as signed 32-bit values, e.g.
        /// 1234/100 gives 12.34, and a zero denominator yields 0. String, undefined, single and
        /// double formats throw.
        /// </summary>
        double ConvertAnyFormat(byte[] basePtr, int valueIndex, formats Format) {
            switch(Format) {
                case formats.FMT_SBYTE:
                    return (sbyte)basePtr[valueIndex];
                case formats.FMT_BYTE:
                    return basePtr[valueIndex];

                case formats.FMT_USHORT:
                    return get16u(basePtr, valueIndex);

                case formats.FMT_ULONG:
                    return get32u(basePtr, valueIndex);

                case formats.FMT_URATIONAL:
                case formats.FMT_SRATIONAL: {
                        int Den=get32s(basePtr, 4+valueIndex);
                        if(Den == 0) {
                            return 0;
                        } else {
                            return (double)get32s(basePtr, valueIndex) / Den;
                        }
                    }

                case formats.FMT_SSHORT: {
                        return (short)get16u(basePtr, valueIndex);
                    }

                case formats.FMT_SLONG:
                    return get32s(basePtr, valueIndex);

                default:
                    throw new Exception("Illegal format code " + Format + " in Exif header");

            }
        }

        /// <summary>
        /// Used when a value exceeds 4 bytes: the entry's last field is an offset relative to
        /// offsetOffsetBase, rejected if offset plus byteCount would run past exifLength. The
        /// result indexes exifSection directly.
        /// </summary>
        int getValuePtr(int offsetOffsetBase, uint exifLength, int dirEntryOffset, tags tag, int byteCount)
        {
            int valuePtr;
            uint OffsetVal = get32u(exifSection, dirEntryOffset + 8);
            if(OffsetVal + byteCount > exifLength) {
                // Bogus pointer offset and / or bytecount value
                throw new Exception(string.Format("Illegal value pointer for tag {0} in Exif", tag));
            }
            valuePtr = offsetOffsetBase + (int)OffsetVal;
            return valuePtr;
        }

        /// <summary>
        /// Reads three consecutive components, e.g. three rationals at valuePtr, +8 and +16 for
        /// degrees, minutes and seconds.
        /// </summary>
        double [] getDoubleThree(formats format, int componentSize, int valuePtr)
        {
            return Enumerable.Range(0, 3).Select((c) =>
                ConvertAnyFormat(exifSection, valuePtr + c*componentSize, format)).ToArray();
        }


        /// <summary>
        /// Replaces ImageInfo with a fresh object each time a GPS directory is parsed. Entries are
        /// bounds-checked against offsetOffsetBase+ExifLength, which equals the section length.
        /// Tags not matched below are ignored.
        /// </summary>
        void ProcessGpsInfo(int offsetDirStart, int offsetOffsetBase, uint ExifLength)
        {
            ImageInfo = new ImageInfo_t();
            int NumDirEntries = get16u(exifSection, offsetDirStart);
            foreach(int de in Enumerable.Range(0, NumDirEntries) ) {
                int de_offset = calcDirEntryOffset(offsetDirStart, de);
                if(de_offset + 12 > offsetOffsetBase + ExifLength) {
                    throw new Exception("GPS info directory goes past end of exif");
                }
                int Tag = get16u(exifSection, de_offset);
                formats Format = (formats)get16u(exifSection, de_offset + 2);
                int Components = get32s(exifSection, de_offset + 4);
                if((uint)(Format - 1) >= numberOfFormats) {
                    // (-1) catches illegal zero case as unsigned underflows to positive large.
                    throw new Exception(string.Format("Illegal number format {0} for Exif gps tag {1}",Format, (tags)Tag));
                }
                int ComponentSize=bytesPerFormat[(uint)Format];
                int ByteCount=Components*ComponentSize;
                int valuePtr;
                if(ByteCount > 4) {
                    valuePtr = getValuePtr(offsetOffsetBase, ExifLength, de_offset, (tags)Tag, ByteCount);
                } else {
                    // In this format and count, value is always 4 bytes
                    valuePtr = de_offset+8;
                }
                switch( Tag) {
                    case (int)tags.TAG_GPS_LAT_REF:
                        // The reference tags store their first byte as a character.
                        ImageInfo.GpsLatRef = (char)exifSection[valuePtr];
                        break;
                    case (int)tags.TAG_GPS_LONG_REF:
                        ImageInfo.GpsLongRef = (char)exifSection[valuePtr];
                        break;
                    case (int)tags.TAG_GPS_ALT_REF:
                        // Any nonzero altitude reference becomes '-', zero becomes a space.
                        ImageInfo.GpsAltRef = exifSection[valuePtr]!=0 ? '-' : ' ';
                        break;
                    case (int)tags.TAG_GPS_LAT:
                        ImageInfo.GpsLat = getDoubleThree(Format, ComponentSize, valuePtr);
                        break;
                    case (int)tags.TAG_GPS_LONG:
                        ImageInfo.GpsLong = getDoubleThree(Format, ComponentSize, valuePtr);
                        break;
                    case (int)tags.TAG_GPS_ALT:
                        ImageInfo.GpsAltt = new double[] { ConvertAnyFormat(exifSection, valuePtr, Format) };
                        break;
                }
            }
        }


        /// <summary>
        /// The GPS tag's value is an offset to the GPS directory, relative to offsetOffsetBase, and
        /// it must land inside the Exif data.
        /// </summary>
        void processTagGpsInfo(int offsetOffsetBase, uint exifLength, int byteCount, int valuePtr)
        {
            int offsetValue = offsetOffsetBase + (int)get32u(exifSection, valuePtr);
            if(offsetValue < offsetOffsetBase || offsetValue > offsetOffsetBase+exifLength) {
                throw new Exception("Illegal GPS directory link in Exif");
            }
            ProcessGpsInfo(offsetValue, offsetOffsetBase, exifLength);
        }





        /// <summary>
        /// Rejects NestingLevel above 4. For each entry it validates format and count, locates the
        /// value, and hands a GPS tag on to processTagGpsInfo.
        /// </summary>
        void ProcessExifDir(int offsetDirStart, int offsetOffsetBase, uint exifLength, int NestingLevel)
        {
            if (NestingLevel > 4){
                throw new Exception("Maximum Exif directory nesting exceeded (corrupt Exif header)");
            }
            int NumDirEntries = get16u(exifSection, offsetDirStart);
            

            foreach(int de in Enumerable.Range(0, NumDirEntries) ) {
                int de_offset = calcDirEntryOffset(offsetDirStart, de);

                int Tag = get16u(exifSection, de_offset);
                formats Format = (formats)get16u(exifSection, de_offset + 2);
                uint components = get32u(exifSection, de_offset + 4);
                if((uint)(Format-1) >= numberOfFormats) {
                    // (-1) catches illegal zero case as unsigned underflows to positive large.
                    throw new Exception(string.Format("Illegal number format {0} for tag {1} in Exif",Format, (tags)Tag));
                }
                // Capping the count at 0x10000 keeps ByteCount within 0x10000*8 = 524288, so the
                // multiplication cannot overflow int.
                if(components > 0x10000) {
                    throw new Exception(string.Format("Too many components {0} for tag {1} in Exif", components, (tags)Tag));
                }
                // フォーマットの種類で，違うデータ．0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 なので，これを乗算
                int ByteCount=(int)components*bytesPerFormat[(uint)Format];
                int valuePtr;
                if(ByteCount > 4) {
                    valuePtr = getValuePtr(offsetOffsetBase, exifLength, de_offset, (tags)Tag, ByteCount);
                } else {
                    // 値は，2 番目のオフセットフィールドにある．
                    valuePtr = de_offset+8;
                }

                // This throws, so the exception propagates out of ProcessFile and parsing stops at
                // this entry.
                if(Tag == (int)tags.TAG_MAKER_NOTE) {
                    throw new Exception("Maker note: Skipped");
                }

                if(Tag == (int)tags.TAG_GPSINFO) {
                    processTagGpsInfo(offsetOffsetBase, exifLength, ByteCount, valuePtr);
                }
            }
        }

        /// <summary>
        /// Bytes 8 and 9 start the TIFF header: "MM" means big-endian, "II" little-endian.
        /// </summary>
        bool checkAlignmentMarker(char c)
        {
            return (exifSection[8]==c && exifSection[9]==c);
        }


        /// <summary>
        /// おそらく，ヘッダが正しい exif セクションのなかで，よい感じのアライメントマーカーを探す．
        /// </summary>
        void process_EXIF()
        {
            // isBigEndian is assigned before any get16u/get32s call because both depend on it.
            isBigEndian=checkAlignmentMarker('M');
            if(!isBigEndian && !checkAlignmentMarker('I')) {
                throw new Exception("Invalid Exif alignment marker.");
            }
            // Checks the TIFF header's fixed 0x2a word.
            if(get16u(exifSection, 10) != 0x2a) {
                throw new Exception("Invalid Exif start (1)");
            }
            // Offsets inside Exif are relative to byte 8, and the first directory's offset sits at
            // byte 12. Passing length minus 8 keeps offset checks within the array.
            ProcessExifDir(8+get32s(exifSection,12), 8, (uint)exifSection.Length-8, 0);
        }

        /// <summary>
        /// Returns the first byte that follows a 0xFF and is not itself 0xFF, so padding such as FF
        /// FF E1 yields E1. Values outside the named markers are still returned cast.
        /// </summary>
        static markers seekMarker(Stream infile)
        {
            int a=0;
            while(true) {
                int c=infile.ReadByte();
                if(c < 0) {
                    throw new Exception("Premature end of file?");
                }
                if(c != 255 && a == 255) {
                    return (markers)c;
                }
                a = c;
            }
        }

        /// <summary>
        /// jpeg セクションを読み込み
        /// </summary>
        bool ReadJpegSections(Stream infile)
        {
            // 「SOI (=Start Of Image)」は， FFD8FF というバイナリ列に対応する JPEG ファイルの先頭領域です．
            if(infile.ReadByte()!=0xff || infile.ReadByte()!=0xd8) {
                // Not starting with FF D8 means no JPEG, so the result is false rather than an
                // exception.
                return false;
            }

            while(true) {
                markers Marker=seekMarker(infile);
                byte a=(byte)infile.ReadByte();
                byte b=(byte)infile.ReadByte();
                // The big-endian length counts its own two bytes, so 2 means an empty payload.
                int itemlen=(a<<8) | b;
                if(itemlen<2)
                    throw new Exception("invalid marker");

                //ヘッダーの部分だけ取り出している．
                exifSection=new byte[itemlen];
                exifSection[0]=a;
                exifSection[1]=b;
                // A short Read is treated as end of file. Each section overwrites exifSection.
                if(infile.Read(exifSection, 2, itemlen-2) != itemlen-2) {
                    throw new Exception("Premature end of file?");
                }
                
                // マーカーが SOS ならば，これは jpeg の後に続く最後のデータ領域であり，
                // jpeg ファイルの終端部分となる．
                // 正常な jpeg は， SOS (Start Of Stream) で実際のデータをはじめ，
                // EOI (End Of Image) マーカーで終端する．
                if(Marker==markers.M_SOS)
                    return true;

                // Exif の処理
                if( Marker==markers.M_EXIF &&
                    exifSection[2]=='E' &&
                    exifSection[3]=='x' &&
                    exifSection[4]=='i' &&
                    exifSection[5]=='f' &&
                    exifSection[6]==0 &&
                    exifSection[7]==0 ) {
                    // Only reached when the payload begins with "Exif" and two zero bytes.
                    process_EXIF();
                }
            }
        }




        /// <summary>
        /// Stays null unless a GPS directory has been parsed.
        /// </summary>
        public ImageInfo_t ImageInfo;

        /// <summary>
        /// The stream is closed in finally even when parsing throws, and exceptions propagate to
        /// the caller. The result is true only once the SOS marker is reached.
        /// </summary>
        public bool ProcessFile(Stream stream)
        {
            try {
                return ReadJpegSections(stream);
            } finally {
                stream.Close();
            }
        }




        /// <summary>
        /// With reference 'N' and latitude {35, 40, 12.5}, the latitude part reads "N35d 40m
        /// 12.5s", and the longitude follows after a space.
        /// </summary>
        public string DigestResult {
            get {
                if(ImageInfo == null || ImageInfo.GpsLat == null || ImageInfo.GpsLong == null) {
                    return "(no GPS info)";
                }

                string sLat = string.Format("{0}d {1}m {2}s", ImageInfo.GpsLat[0], ImageInfo.GpsLat[1], ImageInfo.GpsLat[2]);
                string sLong = string.Format("{0}d {1}m {2}s", ImageInfo.GpsLong[0], ImageInfo.GpsLong[1], ImageInfo.GpsLong[2]);
                return string.Format("{0}{1} {2}{3}", ImageInfo.GpsLatRef, sLat, ImageInfo.GpsLongRef, sLong);
            }
        }

        /// <summary>
        /// Same layout as DigestResult but with CR LF between latitude and longitude.
        /// </summary>
        public string DigestResult2 {
            get {
                if(ImageInfo == null || ImageInfo.GpsLat == null || ImageInfo.GpsLong == null) {
                    return "(no GPS info)";
                }

                string sLat = string.Format("{0}d {1}m {2}s", ImageInfo.GpsLat[0], ImageInfo.GpsLat[1], ImageInfo.GpsLat[2]);
                string sLong = string.Format("{0}d {1}m {2}s", ImageInfo.GpsLong[0], ImageInfo.GpsLong[1], ImageInfo.GpsLong[2]);
                return string.Format("{0}{1}\r\n{2}{3}", ImageInfo.GpsLatRef, sLat, ImageInfo.GpsLongRef, sLong);
            }
        }
    }
}
