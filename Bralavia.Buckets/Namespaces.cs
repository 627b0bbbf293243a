// The namespaces that first-commit files name in a using line and that hold no type (yet), so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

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
