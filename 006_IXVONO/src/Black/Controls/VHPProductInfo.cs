/*
 * Holds one product entry's position, thumbnail, selection state, label text and two untyped
 * object references. The copy constructor carries over only the thumbnail, selection and label
 * text.
 */
using System;

namespace IXVONO.Black.Controls
{
    public class VHPProductInfo
    {
        public double XPos;
        public double YPos;
        public string Thumbnail;
        public Boolean HasTC;
        public object thumbContainer;
        public Boolean Selected;
        public object objectinfo;
        public string labeltext;

        //Default
        public VHPProductInfo()
        {
        }
        //Copy
        public VHPProductInfo(VHPProductInfo obj)
        {
            // Position is set to -1 and the container and info references are cleared, not shared
            // with the source.
            XPos = -1;
            YPos = -1;
            Thumbnail = obj.Thumbnail;
            HasTC = false;
            thumbContainer = null;
            Selected=obj.Selected;
            labeltext=obj.labeltext;
            objectinfo = null;
        }
    }

    
}
