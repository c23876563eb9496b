/*
 * Holds fixed help-page addresses as static read-only strings, so callers can link to them
 * directly.
 */
namespace TelneTor.NetWork
{
    public class UrlDefine
    {
        public static readonly string PriUrl = "https://help.example/as/web/h5/migPri.html";
        public static readonly string BookUrl = "https://help.example/as/web/h5/migBook.html";
        public static readonly string FaqUrl = "https://help.example/as/web/h5/migFaq.html";


    }
}
