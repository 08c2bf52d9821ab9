using Microsoft.AspNetCore.Components;

namespace Elnebex.Web.Client.Shared;

public partial class DemoCarousel : ComponentBase
{
}
