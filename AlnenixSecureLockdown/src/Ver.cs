using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Alnenix.SecureLockdown
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18058")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://remote.example/SecureLockdown/Data")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://remote.example/SecureLockdown/Data", IsNullable = true)]
    public class Ver : IComparable<Ver>
    {

        public int Major = -1;

        public int Minor = -1;

        public int Build = -1;

        public int Revision = -1;

        public string Name = string.Empty;

        public Ver() { }

        public Ver(string name, int major, int minor, int build, int revision)
        {
            this.Name = name;
            this.Major = major;
            this.Minor = minor;
            this.Build = build;
            this.Revision = revision;
        }

        public Ver(string name, int major, int minor, int build)
        {
            this.Name = name;
            this.Major = major;
            this.Minor = minor;
            this.Build = build;
        }

        public Ver(string name, int major, int minor)
        {
            this.Name = name;
            this.Major = major;
            this.Minor = minor;
        }

        public Ver(string name, Version version)
        {
            this.Name = name;
            this.Major = version.Major;
            this.Minor = version.Minor;
            this.Build = version.Build;
            this.Revision = version.Revision;
        }

        public override string ToString()
        {
            var ver = GetPart(this.Major) + GetPart(this.Minor) + GetPart(this.Build) + GetPart(this.Revision);
            if (ver.StartsWith("."))
                return ver.Substring(1);
            else
                return ver;
        }

        private string GetPart(int part)
        {
            if (part < 0)
                return "";

            return "." + part.ToString();
        }

        #region IComparable Members

        public int CompareTo(Ver ver)
        {
            if (ver == null)
                return 1;

            if (ver.Name.CompareTo(this.Name) != 0)
                throw new ArgumentException("Must compare instances with same name. Name mismatch");

            int comp;

            comp = ComparePart(this.Major, ver.Major);
            if (comp != 0)
                return comp;

            comp = ComparePart(this.Minor, ver.Minor);
            if (comp != 0)
                return comp;

            comp = ComparePart(this.Build, ver.Build);
            if (comp != 0)
                return comp;

            comp = ComparePart(this.Revision, ver.Revision);
            if (comp != 0)
                return comp;

            return 0;
        }

        private int ComparePart(int part1, int part2)
        {
            if (part1 < 0 && part2 < 0)
                return 0;

            if (part1 < 0)
                return -1;

            if (part2 < 0)
                return 1;

            return part1.CompareTo(part2);
        }

        #endregion
    }
}
