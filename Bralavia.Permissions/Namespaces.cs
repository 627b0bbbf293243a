// The namespaces that first-commit files name in a using line and that hold no type (yet), so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

namespace Bralavia.Permissions.Application.Interfaces
{
}

namespace Bralavia.Permissions.Infrastructure.Services.Services
{
}
