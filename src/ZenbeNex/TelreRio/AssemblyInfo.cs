namespace ZenbeNex.TelreRio
{
    public static class AssemblyInfo
    {
        public const string Title = "MiriRo";
        public const string Description = "MiriRo mobile application";
        public const string Company = "ZENBENEX d.o.o.";
        public const string Product = "MiriRo";
        public const string Copyright = "Copyright © 2020 ZENBENEX d.o.o.";
        public const string Trademark = "";
        public const string Culture = "";

        public const string Version = "5.0.0.0";
        public const string FileVersion = "5.0.0.0";

        public const string Configuration = "Release";
    }
}
