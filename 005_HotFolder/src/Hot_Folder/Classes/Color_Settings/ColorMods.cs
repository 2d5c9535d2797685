/*
 * Holds the color adjustment values for the three channels and copies them to and from the shared
 * Settings store. Load reads each value by key. Save writes them all and then persists the store
 * with one Save call.
 */
using HotFolderPrints.Commons;

namespace Hot_Folder.Classes.Color_Settings
{
    public class ColorMods
    {
        public int red;
        public int green;
        public int blue;
        public int bred;
        public int bgreen;
        public int bblue;
        public int cred;
        public int cgreen;
        public int cblue;
        /// <summary>
        /// These starting values last only until Load, which overwrites every field with what
        /// Settings returns.
        /// </summary>
        public double gred = 1.0;
        public double ggreen = 1.0;
        public double gblue = 1.0;
        public float saturation = 1.0f;
        public float sharpen;

        public ColorMods() { } //Default Constructor

        public void Load()
        {            
            red = Settings.Instance.GetInt("Red");
            bred = Settings.Instance.GetInt("BRed");
            cred = Settings.Instance.GetInt("CRed");
            gred = Settings.Instance.GetDouble("GRed");

            green = Settings.Instance.GetInt("Green");
            bgreen = Settings.Instance.GetInt("BGreen");
            cgreen = Settings.Instance.GetInt("CGreen");
            ggreen = Settings.Instance.GetDouble("GGreen");

            blue = Settings.Instance.GetInt("Blue");
            bblue = Settings.Instance.GetInt("BBlue");
            cblue = Settings.Instance.GetInt("CBlue");
            gblue = Settings.Instance.GetDouble("GBlue");

            // The field saturation is stored under "Chroma" and sharpen under "Sharpness"; Save
            // uses the same pairs, so a key rename must change both methods.
            saturation = Settings.Instance.GetFloat("Chroma");
            sharpen = Settings.Instance.GetFloat("Sharpness");            
        }

        public void Save()
        {
            Settings.Instance.SetInt("Red", red);
            Settings.Instance.SetInt("Green", green);
            Settings.Instance.SetInt("Blue", blue);

            Settings.Instance.SetInt("CRed", cred);
            Settings.Instance.SetInt("CGreen", cgreen);
            Settings.Instance.SetInt("CBlue", cblue);

            Settings.Instance.SetInt("BRed", bred);
            Settings.Instance.SetInt("BGreen", bgreen);
            Settings.Instance.SetInt("BBlue", bblue);

            Settings.Instance.SetDouble("GRed", gred);
            Settings.Instance.SetDouble("GGreen", ggreen);
            Settings.Instance.SetDouble("GBlue", gblue);

            Settings.Instance.SetFloat("Chroma", saturation);
            Settings.Instance.SetFloat("Sharpness", sharpen);

            // Called after all 14 Set calls, so the values are persisted together.
            Settings.Instance.Save();
        }
    }
}
