using Fiddler;

namespace Fiddler
{
}
