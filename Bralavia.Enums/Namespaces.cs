// The namespaces that first-commit files name in a using line and that hold no type, so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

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
