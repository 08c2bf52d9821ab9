using Elnebex.Web.Client.Shared;

namespace Elnebex.Web.Client;
