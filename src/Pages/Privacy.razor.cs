using Microsoft.AspNetCore.Components;

namespace Elnebex.Web.Client.Pages;
[Route("/privacy")]
public partial class Privacy
{
}
