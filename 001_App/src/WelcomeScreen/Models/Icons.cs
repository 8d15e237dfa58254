/*
 * Names four icon kinds, Docs through Videos, implicitly numbered 0 to 3.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Fiddler;
using Newtonsoft.Json;

namespace WelcomeScreen.Models
{
    public enum Icons { Docs, Articles, Blogs, Videos };
}
