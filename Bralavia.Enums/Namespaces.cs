// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

namespace Bralavia.Enums.Constants
{
}

namespace Bralavia.Enums.Currencies
{
}

namespace Bralavia.Enums.Errors
{
}

namespace Bralavia.Enums.Legacy.Account
{
}

namespace Bralavia.Enums.Legacy.Games
{
}

namespace Bralavia.Enums.Legacy.Promotions
{
}

namespace Bralavia.Enums.Level
{
}

namespace Bralavia.Enums.Transfer
{
}

namespace Bralavia.Enums.WinUp
{
}

namespace Bralavia.Enums.Legacy.Accounts
{
}
