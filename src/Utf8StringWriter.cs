/*
 * StringWriter reporting UTF-8, so XML written through it declares utf-8.
 */
using System.IO;
using System.Text;

namespace SelroTro.MotoDB;
public sealed class Utf8StringWriter: StringWriter
{
    public override Encoding Encoding => Encoding.UTF8;
}
