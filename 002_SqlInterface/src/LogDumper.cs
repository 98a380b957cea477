namespace GarnovexLogger
{
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    /// <summary>
    /// DataContext.Log target: hands the SQL text that LINQ to SQL writes to System.Diagnostics.Trace.
    /// </summary>
    public class LogDumper : TextWriter
    {
        public override Encoding Encoding => Encoding.Unicode;

        public override void Write(char value) => Trace.Write(value.ToString());

        public override void Write(string value) => Trace.Write(value);

        public override void WriteLine(string value) => Trace.WriteLine(value);
    }
}

namespace Constants { }

namespace HelperFunctions { }
