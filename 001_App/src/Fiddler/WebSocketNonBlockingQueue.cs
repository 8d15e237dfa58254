namespace Fiddler
{
}
