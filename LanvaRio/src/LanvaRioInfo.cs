/*
 * Supplies the name, identifier, and blank description and author fields that Grasshopper shows
 * for the LanvaRio plug-in assembly.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace LanvaRio
{
    public class LanvaRioInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "LanvaRio Info";
            }
        }

        public override Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        public override string Description
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Grasshopper tells this assembly apart by this GUID; it must stay fixed and distinct from
        /// the component GUID.
        /// </summary>
        public override Guid Id
        {
            get
            {
                return new Guid("B388C003-98D3-4612-ACB9-1331CED60AC0");
            }
        }

        public override string AuthorName
        {
            get
            {
                return "";
            }
        }

        public override string AuthorContact
        {
            get
            {
                return "";
            }
        }
    }
}
