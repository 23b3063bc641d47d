/*
 * Keeps a list of map pins and moves it between KML 2.2 documents, startup markers and a bounding
 * box for the map. Pins come either from a loaded XDocument or from the active startup markers,
 * and Save writes the whole list back out as KML, adding a base64 JPEG element in a separate
 * namespace when a pin has an image. Every load appends to the existing list rather than replacing
 * it. GetPinns returns the live list itself, not a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Windows;


namespace Plotier001
{
    /// <summary>
    /// プロットの情報
    /// </summary>
    public class Plots
    {
        /// <summary>
        /// Kept from the last LoadFromXDocument so getRawPinnsFromDoc can read it; Save builds its
        /// own document and leaves this one alone.
        /// </summary>
        XDocument doc;

        List<MySinglePinn> pins=new List<MySinglePinn>();

        /// <summary>
        /// Takes the smallest latitude and smallest longitude over all pins, which may come from
        /// different pins: pins at (35,139) and (34,140) give (34,139). With no pins it returns a
        /// default Location.
        /// </summary>
        public Microsoft.Maps.MapControl.Location GetUpperLeft()
        {
            if (pins.Count() == 0) {
                return new Microsoft.Maps.MapControl.Location();
            }
            return new Microsoft.Maps.MapControl.Location(
                pins.Select(c=>c.Latitude).Min(),
                pins.Select(c=>c.Longitude).Min());
        }

        /// <summary>
        /// Same as GetUpperLeft but with maxima, so the pins above give (35,140).
        /// </summary>
        public Microsoft.Maps.MapControl.Location GetLowerRight()
        {
            if (pins.Count() == 0) {
                return new Microsoft.Maps.MapControl.Location();
            }
            return new Microsoft.Maps.MapControl.Location(
                pins.Select(c=>c.Latitude).Max(),
                pins.Select(c=>c.Longitude).Max());
        }

        public void Load(FileStream stream)
        {
            XDocument doc=XDocument.Load(stream);
            
            LoadFromXDocument(doc);
        }

        public void LoadFromXDocument(XDocument doc)
        {
            this.doc=doc;
            // The kml, Document, name and description elements must all exist, or reading Value
            // fails.
            this.Name=doc.Element(Constants.Kml22ns+"kml").Element(Constants.Kml22ns+"Document").Element(Constants.Kml22ns+"name").Value;
            this.Description=doc.Element(Constants.Kml22ns+"kml").Element(Constants.Kml22ns+"Document").Element(Constants.Kml22ns+"description").Value;

            // getRawPinnsFromDoc is lazy; AddRange runs it now, so coordinate or base64 parse
            // errors surface here.
            pins.AddRange(getRawPinnsFromDoc());
        }

        public void LoadFromParams(StartupParams startupParams) {
            // Counts only active markers, so inactive, active, active yields the names A and B,
            // and more than 26 run past Z into the following characters.
            int i=0;
            foreach(var e in startupParams.Markers) {
                if(e.IsActive()) {
                    MySinglePinn pin=new MySinglePinn();
                    pin.Name=((char)('A'+(i++))).ToString();
                    pin.Latitude=e.Latitude;
                    pin.Longitude=e.Longtitude;
                    string desc=e.Description;
                    if(string.IsNullOrEmpty(desc)) {
                        desc=pin.Name;
                    }

		    if(string.IsNullOrEmpty(e.Url)) {
                        pin.Description=Util.MakeHtml(desc);
                    } else {
                        // The URL goes into href as given; {1} is the URL and {0} the link text.
                        pin.Description=string.Format("<a href='{1}'>{0}</a>", Util.MakeHtml(desc), e.Url);
                    }
                    
                    pins.Add(pin);
                }
            }
        }

        public void Save(Stream stream)
        {
            XElement document=new XElement(Constants.Kml22ns+"Document");
            document.Add(new XElement(Constants.Kml22ns+"name", this.Name));
            document.Add(new XElement(Constants.Kml22ns+"description", this.Description));

            foreach(var pin in pins) {
                XElement placemark=new XElement(Constants.Kml22ns+"Placemark");
                placemark.Add(new XElement(Constants.Kml22ns+"name", pin.Name));
                placemark.Add(new XElement(Constants.Kml22ns+"description", pin.Description));
                // KML orders coordinates as longitude, latitude, altitude, with altitude always
                // 0.0: longitude 139.7 and latitude 35.6 give "139.7,35.6,0.0".
                placemark.Add(new XElement(Constants.Kml22ns+"Point", new XElement(Constants.Kml22ns+"coordinates", string.Join(",", pin.Longitude, pin.Latitude, "0.0"))));
                if(pin.smallJpegImage != null) {
                    placemark.Add(new XElement(Constants.MyExtns+"Jpeg", Convert.ToBase64String(pin.smallJpegImage)));
                }
                document.Add(placemark);
            }
            XDocument doc=new XDocument(new XElement(Constants.Kml22ns+"kml", document));
            doc.Save(stream);
        }


        public string Name { get; set; }
        public string Description { get; set; }

        


        

        /// <summary>
        /// Skips placemarks with no Point, or whose coordinates lack a second comma, so
        /// "139.7,35.6" without altitude is dropped.
        /// </summary>
        IEnumerable<MySinglePinn> getRawPinnsFromDoc()
        {
            if (doc != null) {
                IEnumerable<XElement> des=doc.Descendants(Constants.Kml22ns+"Placemark");
                foreach(var de in des) {
                    XElement geoCoord=de.Element(Constants.Kml22ns+"Point");
                    if(geoCoord == null) {
                        continue;
                    }
                    string str=geoCoord.Element(Constants.Kml22ns+"coordinates").Value;
                    int i0=str.IndexOf(',');
                    // For "139.7,35.6,0", i0 is 5 and i1 is 10, so longitude is "139.7" and
                    // latitude is Substring(6, 4), "35.6".
                    int i1=str.IndexOf(',', i0+1);
                    if(i0 < 0 || i1 < 0) {
                        continue;
                    }
                    byte[] smallJpegImage=null;
                    XElement imgEl=de.Element(Constants.MyExtns+"Jpeg");
                    if (imgEl != null) {
                        smallJpegImage=Convert.FromBase64String(imgEl.Value);
                    }
                    yield return new MySinglePinn
                    {
                        Longitude=double.Parse(str.Substring(0,i0)),
                        Latitude=double.Parse(str.Substring(i0+1, i1-(i0+1))),
                        Name=de.Element(Constants.Kml22ns+"name").Value,
                        Description=de.Element(Constants.Kml22ns+"description").Value,
                        smallJpegImage=smallJpegImage,
                    };
                }
            }
        }

        public IEnumerable<MySinglePinn> GetPinns() {
            return pins;
        }

        internal void Add(MySinglePinn newitem)
        {
            if (pins != null) {
                pins.Add(newitem);
            }
        }

        internal void Remove(MySinglePinn wishToRemoveItem)
        {
            if (pins != null) {
                // List.Remove drops only the first equal entry and does nothing if none is found.
                pins.Remove(wishToRemoveItem);
            }
        }
    }
}
