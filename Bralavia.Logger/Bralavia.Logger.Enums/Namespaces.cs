// The namespaces that files of the library name in a using line and that hold no type, so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

namespace Bralavia.Logger.Enums
{
}
