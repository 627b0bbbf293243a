// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Enums
{
}

namespace Bralavia.Buckets.Application.BusinessLayer.Security.Constants
{
}

namespace Bralavia.Buckets.Application.BusinessLogic.Account
{
}

namespace Bralavia.Buckets.Application.CoreFramework
{
}

namespace Bralavia.Buckets.Application.Domain
{
}

namespace Bralavia.Buckets.Application.Dtos
{
}

namespace Bralavia.Buckets.Application.Interfaces.Buckets
{
}

namespace Bralavia.Buckets.Application.Services
{
}

namespace Bralavia.Buckets.Cashdesk
{
}

namespace Bralavia.Buckets.Contracts
{
}

namespace Bralavia.Buckets.Domain.Bucket
{
}

namespace Bralavia.Buckets.Services
{
}
