/*
 * Holds one plotted point's coordinates, name, description and small JPEG image, and derives
 * display text and the first web address in that text.
 */
using System;
using System.Linq;


namespace Plotier001
{
    /// <summary>
    /// 実際のplotier編集プログラムにおける座標プロットのデータベースの
    /// １レコードを表す．
    /// </summary>
    public class MySinglePinn
    {
        public byte[] smallJpegImage;
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        

        /// <summary>
        /// Falls back to Name when Description is blank; otherwise returns Description passed
        /// through Util.ParseHtml, and the URL lookups below search this derived text.
        /// </summary>
        public string CoockedDescription {
            get {
                if (string.IsNullOrEmpty(Description.Trim())) {
                    return Name;
                }
                return Util.ParseHtml(Description);
            }
        }
        



        public override string ToString()
        {
            return Name;
        }

        bool isUrlChar(char ch)
        {
            // http://[7bit_ascii_byte]+
            return ch>32 && ch!='"';
        }

        string getUrlSub(string header) {
            int i=this.CoockedDescription.IndexOf(header);
            if (i<0) {
                return null;
            }
            var j=this.CoockedDescription.Substring(i);
            
            return new string(j.TakeWhile(c=>isUrlChar(c)).ToArray());
        }
        
        public string GetUrl() {
            if(string.IsNullOrEmpty(this.CoockedDescription)) {
                return null;
            }
            return getUrlSub("http://") ?? getUrlSub("https://");
        }
    }
}
