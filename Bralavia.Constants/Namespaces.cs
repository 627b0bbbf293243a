// The namespaces that first-commit files name in a using line and that hold no type, so those
// directives resolve; a type that turns out to be needed gets its own file in its namespace folder.

namespace Bralavia.Constants.Account
{
}

namespace Bralavia.Constants.Account.ReasonText
{
}

namespace Bralavia.Constants.Enums
{
}

namespace Bralavia.Constants.Legacy.Account
{
}

namespace Bralavia.Constants.Legacy.Card
{
}

namespace Bralavia.Constants.Legacy.Cards
{
}

namespace Bralavia.Constants.Legacy.CashDeskDraws.Configurations
{
}

namespace Bralavia.Constants.Legacy.GenericBalances
{
}

namespace Bralavia.Constants.Legacy.SASMeters
{
}

namespace Bralavia.Constants.Localization
{
}

namespace Bralavia.Constants.Bralavia
{
}
