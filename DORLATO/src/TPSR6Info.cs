using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace DORLATO
{
    public class TPSR6Info : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                // Name shown for the library in Grasshopper.
                return "DORLATO";
            }
        }
        public override Bitmap Icon
        {
            get
            {
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return null;
            }
        }
        public override string Description
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return "";
            }
        }
        public override Guid Id
        {
            get
            {
                // Identifies this plug-in assembly to Grasshopper. Changing it makes files saved
                // with it report the library as missing.
                return new Guid("62ac0933-84a1-42cd-b714-1ab8a1a64a80");
            }
        }

        public override string AuthorName
        {
            get
            {
                //Return a string identifying you or your company.
                return "";
            }
        }
        public override string AuthorContact
        {
            get
            {
                //Return a string representing your preferred contact details.
                return "";
            }
        }
    }
}
