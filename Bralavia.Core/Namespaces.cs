// The namespaces that first-commit files name in a using line and that hold no type, so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

namespace Bralavia.Core.Application.Globalization
{
}

namespace Bralavia.Core.Crypto.Builder
{
}

namespace Bralavia.Core.Crypto.Dtos
{
}

namespace Bralavia.Core.Crypto.Interfaces
{
}

namespace Bralavia.Core.Crypto.Services.EmbeddedFileHash
{
}

namespace Bralavia.Core.Crypto.Services.FileHash
{
}
