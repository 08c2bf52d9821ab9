using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elnebex.Lib.Interfaces;
using Elnebex.Web.Client.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using MudBlazor;

namespace Elnebex.Web.Client.Shared {

    public partial class Uploader : ComponentBase {
        // currently selected images
        public ElnebexBrowserImage CurrentFile { get; set; } = null;
        public ElnebexBrowserImage CurrentFileResized { get; set; } = null;

        // temporarily removes some elements from the render tree to force them to re-initialize
        bool Clearing = false;

        [Inject] IJSRuntime Js { get; set; }
        [Inject] ISnackbar Snackbar { get; set; }
        
        // file input reference
        InputFile _inputFile;

        // parameters
        [Parameter] public string Label { get; set; } = "Drag and drop files here or click";
        /// <summary>
        /// DefaultDragClass is static, so it already holds its value when this instance field is
        /// set, even though it is declared further down.
        /// </summary>
        string DragClass = DefaultDragClass;
        [Parameter] public int ImgMaxWidth { get; set; } = 512;
        [Parameter] public int ImgMaxHeight { get; set; } = 512;
        [Parameter] public bool EnforceMaxSize { get; set; } = true;

        // for accepting only certain file types (not really used for anything important since server validation should be done too)
        public ISet<string> AcceptedTypes = new HashSet<string>() {
            "image/jpeg",
            "image/png"
        };

        // async file change handler (initialized in razor file)
        private async Task OnInputFileChanged(InputFileChangeEventArgs e) {
            // A drop ends the drag highlight whether or not the file is then accepted.
            ClearDragClass();
            var success = false;
            try {
                // -- validation --
                if(!AcceptedTypes.Contains(e.File.ContentType)) {
                    Snackbar.Add("Cannot upload files of type \"" + e.File.ContentType + "\"", Severity.Error);
                    return;
                }
                // This is checked before reading, since ElnebexBrowserImage reads at most MaxSize
                // bytes; the message gives whole MB, 20_000_000 / 1_000_000 = 20.
                if(e.File.Size > ElnebexBrowserImage.MaxSize) {
                    Snackbar.Add($"Cannot upload files larger than \"{ElnebexBrowserImage.MaxSize / 1_000_000}\" MB", Severity.Error);
                    return;
                }

                // -- load image --
                ElnebexBrowserImage img = await ElnebexBrowserImage.Create(e.File, Js);
                // Both sides must exceed 64 pixels: a 64 by 1000 image is refused, while 65 by 65
                // passes.
                if(img.Width <= 64 || img.Height <= 64) {
                    Snackbar.Add("This image is too small.", Severity.Error);
                    return;
                }
                // This is set before resizing, so if the resize throws, CurrentFile holds the new
                // image and CurrentFileResized still holds the previous one.
                CurrentFile = img;
                
                // -- resize image if needed --
                CurrentFileResized = EnforceMaxSize ? (ElnebexBrowserImage)await img.ResizeAsync(ImgMaxWidth, ImgMaxHeight) : img;
                success = true;
            } catch(ImageUnableToLoadException) {
                // usually happens when an image with a bad extension is uploaded
                Snackbar.Add("Couldn't load this image format.", Severity.Error);
            } catch(Exception ex) {
                // Only the exception type reaches the user; the full exception goes to the
                // console.
                Snackbar.Add("An error occurred while trying to read this file: " + ex.GetType().FullName, Severity.Error);
                Console.WriteLine(ex);
            }
        }

        // clears the uploader to a state where the user can re-add files
         private async Task Clear() {
             Clearing = true;
             CurrentFile = null;
             ClearDragClass();
             // Awaiting lets Blazor render once with Clearing set, which drops the elements; the
             // render after the handler finishes adds them back new.
             await Task.Delay(100);
             Clearing = false;
         }

        // shows a notice that uploading is not available yet
        private void Upload() {
            Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
            Snackbar.Add("TODO: Upload your files!", Severity.Normal);
        }

        // toggles the drag class when dragging a file over the drop zone
        private void SetDragClass() => DragClass = $"{DefaultDragClass} mud-border-primary";
        private void ClearDragClass() => DragClass = DefaultDragClass;
        private static string DefaultDragClass = "relative rounded-lg border-2 border-dashed  mt-4 pa-2";

        /// <summary>
        /// With the default set, this gives "image/jpeg,image/png", in whatever order the HashSet
        /// yields.
        /// </summary>
        public string Accept() {
            // the actual accept list passed to the input element
            return String.Join(",", AcceptedTypes);
        }
    }
}
