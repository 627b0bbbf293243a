// Namespaces that files of this library name in a using line but that hold no type; they are
// declared empty here so those using directives resolve.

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
