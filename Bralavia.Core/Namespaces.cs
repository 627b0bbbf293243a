// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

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
