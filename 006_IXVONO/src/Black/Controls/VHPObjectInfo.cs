/*
 * Holds one item's layout position, thumbnail string, label, selection flag and the visual
 * container made for it; the copy constructor keeps only thumbnail, selection and label, and
 * resets position and container state.
 */
namespace IXVONO.Black.Controls
{
    public class VHPObjectInfo
    {
        public double XPos;
        public double YPos;
        public string Thumbnail;
        public bool HasTC;
        public object thumbContainer;
        public bool Selected;
        public object objectinfo;
        public string labeltext;


        public VHPObjectInfo()
        {
            XPos = -999;
            YPos = -999;
            Thumbnail = null;
            HasTC = false;
            thumbContainer = null;
            Selected = false;
            labeltext = null;
            objectinfo = null;
        }

        public VHPObjectInfo(VHPObjectInfo obj)
        {
            // A copy starts at -1 rather than the default constructor's -999, and with no
            // container, so it must be laid out and given a container again.
            XPos = -1;
            YPos = -1;
            Thumbnail = obj.Thumbnail;
            HasTC = false;
            thumbContainer = null;
            Selected = obj.Selected;
            labeltext = obj.labeltext;
            objectinfo = null;
        }
    }
}
