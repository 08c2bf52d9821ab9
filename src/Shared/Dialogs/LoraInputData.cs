/*
 * Holds a LoRA selection and strength (default 1.0), enabled only when LoraId has non-whitespace
 * text.
 */
namespace Elnebex.Web.Client.Shared.Dialogs
{
  public class LoraInputData
  {
    // Which LoRA is selected?
    public string LoraId {get;set;}

    public decimal LoraStrength {get;set;} = 1.0M;


    public bool IsEnabled()
    {
      return !string.IsNullOrWhiteSpace(LoraId);
    }
  }
}
