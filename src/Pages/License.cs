/*
 * Renders a static page that shows a fixed license text under two headings. It has no state, no
 * parameters and no lifecycle logic. BuildRenderTree first emits a MyTitle component with a head
 * title and a description. It then emits a PageContainer whose child content is a vertical
 * MudStack holding an h3 heading, an h4 heading and a MudContainer that writes out the whole
 * LicenseText constant. The text is one compile-time concatenation, so building it costs nothing
 * at run time. Its visible layout depends entirely on the container's pre-wrap style keeping the
 * newlines the string holds.
 */
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Pages
{
    /// <summary>
    /// Maps the /license URL to this component. With no route segments or query handling, the page
    /// renders the same on every visit.
    /// </summary>
    [Route("/license")]
    public class License : ComponentBase
    {
        /// <summary>
        /// The compiler joins this concatenation of literals into a single string. Line breaks are
        /// literal \n characters, not markup tags, so they only show because the enclosing
        /// container uses white-space: pre-wrap. The leading \n gives an empty first line, and the
        /// run of five \n before the attachment heading leaves a visible gap. Embedded double
        /// quotes are escaped as \" for C#. Because the string is emitted through AddMarkupContent,
        /// any &lt; or &amp; added to it would be parsed as HTML rather than shown as typed.
        /// </summary>
        private const string LicenseText =
            "\n" +
            "Copyright (c) 2022 Jordan Vale and Casey Lund and contributors\n\n" +
            "CreativeML Open RAIL-M\n" +
            "dated August 22, 2022\n\n" +
            "Section I: PREAMBLE\n\n" +
            "Multimodal generative models are being widely adopted and used, and have the potential to transform the way artists, among other individuals, conceive and benefit from AI or ML technologies as a tool for content creation.\n\n" +
            "Notwithstanding the current and potential benefits that these artifacts can bring to society at large, there are also concerns about potential misuses of them, either due to their technical limitations or ethical considerations.\n\n" +
            "In short, this license strives for both the open and responsible downstream use of the accompanying model. When it comes to the open character, we took inspiration from open source permissive licenses regarding the grant of IP rights. Referring to the downstream responsible use, we added use-based restrictions not permitting the use of the Model in very specific scenarios, in order for the licensor to be able to enforce the license in case potential misuses of the Model may occur. At the same time, we strive to promote open and responsible research on generative models for art and content generation.\n\n" +
            "Even though downstream derivative versions of the model could be released under different licensing terms, the latter will always have to include - at minimum - the same use-based restrictions as the ones in the original license (this license). We believe in the intersection between open and responsible AI development; thus, this License aims to strike a balance between both in order to enable responsible open-science in the field of AI.\n\n" +
            "This License governs the use of the model (and its derivatives) and is informed by the model card associated with the model.\n\n" +
            "NOW THEREFORE, You and Licensor agree as follows:\n\n" +
            "1. Definitions\n\n" +
            "- \"License\" means the terms and conditions for use, reproduction, and Distribution as defined in this document.\n" +
            "- \"Data\" means a collection of information and/or content extracted from the dataset used with the Model, including to train, pretrain, or otherwise evaluate the Model. The Data is not licensed under this License.\n" +
            "- \"Output\" means the results of operating a Model as embodied in informational content resulting therefrom.\n" +
            "- \"Model\" means any accompanying machine-learning based assemblies (including checkpoints), consisting of learnt weights, parameters (including optimizer states), corresponding to the model architecture as embodied in the Complementary Material, that have been trained or tuned, in whole or in part on the Data, using the Complementary Material.\n" +
            "- \"Derivatives of the Model\" means all modifications to the Model, works based on the Model, or any other model which is created or initialized by transfer of patterns of the weights, parameters, activations or output of the Model, to the other model, in order to cause the other model to perform similarly to the Model, including - but not limited to - distillation methods entailing the use of intermediate data representations or methods based on the generation of synthetic data by the Model for training the other model.\n" +
            "- \"Complementary Material\" means the accompanying source code and scripts used to define, run, load, benchmark or evaluate the Model, and used to prepare data for training or evaluation, if any. This includes any accompanying documentation, tutorials, examples, etc, if any.\n" +
            "- \"Distribution\" means any transmission, reproduction, publication or other sharing of the Model or Derivatives of the Model to a third party, including providing the Model as a hosted service made available by electronic or other remote means - e.g. API-based or web access.\n" +
            "- \"Licensor\" means the copyright owner or entity authorized by the copyright owner that is granting the License, including the persons or entities that may have rights in the Model and/or distributing the Model.\n" +
            "- \"You\" (or \"Your\") means an individual or Legal Entity exercising permissions granted by this License and/or making use of the Model for whichever purpose and in any field of use, including usage of the Model in an end-use application - e.g. chatbot, translator, image generator.\n" +
            "- \"Third Parties\" means individuals or legal entities that are not under common control with Licensor or You.\n" +
            "- \"Contribution\" means any work of authorship, including the original version of the Model and any modifications or additions to that Model or Derivatives of the Model thereof, that is intentionally submitted to Licensor for inclusion in the Model by the copyright owner or by an individual or Legal Entity authorized to submit on behalf of the copyright owner. For the purposes of this definition, \"submitted\" means any form of electronic, verbal, or written communication sent to the Licensor or its representatives, including but not limited to communication on electronic mailing lists, source code control systems, and issue tracking systems that are managed by, or on behalf of, the Licensor for the purpose of discussing and improving the Model, but excluding communication that is conspicuously marked or otherwise designated in writing by the copyright owner as \"Not a Contribution.\"\n" +
            "- \"Contributor\" means Licensor and any individual or Legal Entity on behalf of whom a Contribution has been received by Licensor and subsequently incorporated within the Model.\n\n" +
            "Section II: INTELLECTUAL PROPERTY RIGHTS\n\n" +
            "Both copyright and patent grants apply to the Model, Derivatives of the Model and Complementary Material. The Model and Derivatives of the Model are subject to additional terms as described in Section III.\n\n" +
            "2. Grant of Copyright License. Subject to the terms and conditions of this License, each Contributor hereby grants to You a perpetual, worldwide, non-exclusive, no-charge, royalty-free, irrevocable copyright license to reproduce, prepare, publicly display, publicly perform, sublicense, and distribute the Complementary Material, the Model, and Derivatives of the Model.\n" +
            "3. Grant of Patent License. Subject to the terms and conditions of this License and where and as applicable, each Contributor hereby grants to You a perpetual, worldwide, non-exclusive, no-charge, royalty-free, irrevocable (except as stated in this paragraph) patent license to make, have made, use, offer to sell, sell, import, and otherwise transfer the Model and the Complementary Material, where such license applies only to those patent claims licensable by such Contributor that are necessarily infringed by their Contribution(s) alone or by combination of their Contribution(s) with the Model to which such Contribution(s) was submitted. If You institute patent litigation against any entity (including a cross-claim or counterclaim in a lawsuit) alleging that the Model and/or Complementary Material or a Contribution incorporated within the Model and/or Complementary Material constitutes direct or contributory patent infringement, then any patent licenses granted to You under this License for the Model and/or Work shall terminate as of the date such litigation is asserted or filed.\n\n" +
            "Section III: CONDITIONS OF USAGE, DISTRIBUTION AND REDISTRIBUTION\n\n" +
            "4. Distribution and Redistribution. You may host for Third Party remote access purposes (e.g. software-as-a-service), reproduce and distribute copies of the Model or Derivatives of the Model thereof in any medium, with or without modifications, provided that You meet the following conditions:\n" +
            "Use-based restrictions as referenced in paragraph 5 MUST be included as an enforceable provision by You in any type of legal agreement (e.g. a license) governing the use and/or distribution of the Model or Derivatives of the Model, and You shall give notice to subsequent users You Distribute to, that the Model or Derivatives of the Model are subject to paragraph 5. This provision does not apply to the use of Complementary Material.\n" +
            "You must give any Third Party recipients of the Model or Derivatives of the Model a copy of this License;\n" +
            "You must cause any modified files to carry prominent notices stating that You changed the files;\n" +
            "You must retain all copyright, patent, trademark, and attribution notices excluding those notices that do not pertain to any part of the Model, Derivatives of the Model.\n" +
            "You may add Your own copyright statement to Your modifications and may provide additional or different license terms and conditions - respecting paragraph 4.a. - for use, reproduction, or Distribution of Your modifications, or for any such Derivatives of the Model as a whole, provided Your use, reproduction, and Distribution of the Model otherwise complies with the conditions stated in this License.\n" +
            "5. Use-based restrictions. The restrictions set forth in Attachment A are considered Use-based restrictions. Therefore You cannot use the Model and the Derivatives of the Model for the specified restricted uses. You may use the Model subject to this License, including only for lawful purposes and in accordance with the License. Use may include creating any content with, finetuning, updating, running, training, evaluating and/or reparametrizing the Model. You shall require all of Your users who use the Model or a Derivative of the Model to comply with the terms of this paragraph (paragraph 5).\n" +
            "6. The Output You Generate. Except as set forth herein, Licensor claims no rights in the Output You generate using the Model. You are accountable for the Output you generate and its subsequent uses. No use of the output can contravene any provision as stated in the License.\n\n" +
            "Section IV: OTHER PROVISIONS\n\n" +
            "7. Updates and Runtime Restrictions. To the maximum extent permitted by law, Licensor reserves the right to restrict (remotely or otherwise) usage of the Model in violation of this License, update the Model through electronic means, or modify the Output of the Model based on updates. You shall undertake reasonable efforts to use the latest version of the Model.\n" +
            "8. Trademarks and related. Nothing in this License permits You to make use of Licensors’ trademarks, trade names, logos or to otherwise suggest endorsement or misrepresent the relationship between the parties; and any rights not expressly granted herein are reserved by the Licensors.\n" +
            "9. Disclaimer of Warranty. Unless required by applicable law or agreed to in writing, Licensor provides the Model and the Complementary Material (and each Contributor provides its Contributions) on an \"AS IS\" BASIS, WITHOUT WARRANTIES OR CONDITIONS OF ANY KIND, either express or implied, including, without limitation, any warranties or conditions of TITLE, NON-INFRINGEMENT, MERCHANTABILITY, or FITNESS FOR A PARTICULAR PURPOSE. You are solely responsible for determining the appropriateness of using or redistributing the Model, Derivatives of the Model, and the Complementary Material and assume any risks associated with Your exercise of permissions under this License.\n" +
            "10. Limitation of Liability. In no event and under no legal theory, whether in tort (including negligence), contract, or otherwise, unless required by applicable law (such as deliberate and grossly negligent acts) or agreed to in writing, shall any Contributor be liable to You for damages, including any direct, indirect, special, incidental, or consequential damages of any character arising as a result of this License or out of the use or inability to use the Model and the Complementary Material (including but not limited to damages for loss of goodwill, work stoppage, computer failure or malfunction, or any and all other commercial damages or losses), even if such Contributor has been advised of the possibility of such damages.\n" +
            "11. Accepting Warranty or Additional Liability. While redistributing the Model, Derivatives of the Model and the Complementary Material thereof, You may choose to offer, and charge a fee for, acceptance of support, warranty, indemnity, or other liability obligations and/or rights consistent with this License. However, in accepting such obligations, You may act only on Your own behalf and on Your sole responsibility, not on behalf of any other Contributor, and only if You agree to indemnify, defend, and hold each Contributor harmless for any liability incurred by, or claims asserted against, such Contributor by reason of your accepting any such warranty or additional liability.\n" +
            "12. If any provision of this License is held to be invalid, illegal or unenforceable, the remaining provisions shall be unaffected thereby and remain valid as if such provision had not been set forth herein.\n\n" +
            "END OF TERMS AND CONDITIONS\n\n\n\n\n" +
            "Attachment A\n\n" +
            "Use Restrictions\n\n" +
            "You agree not to use the Model or Derivatives of the Model:\n" +
            "- In any way that violates any applicable national, federal, state, local or international law or regulation;\n" +
            "- For the purpose of exploiting, harming or attempting to exploit or harm minors in any way;\n" +
            "- To generate or disseminate verifiably false information and/or content with the purpose of harming others;\n" +
            "- To generate or disseminate personal identifiable information that can be used to harm an individual;\n" +
            "- To defame, disparage or otherwise harass others;\n" +
            "- For fully automated decision making that adversely impacts an individual’s legal rights or otherwise creates or modifies a binding, enforceable obligation;\n" +
            "- For any use intended to or which has the effect of discriminating against or harming individuals or groups based on online or offline social behavior or known or predicted personal or personality characteristics;\n" +
            "- To exploit any of the vulnerabilities of a specific group of persons based on their age, social, physical or mental characteristics, in order to materially distort the behavior of a person pertaining to that group in a manner that causes or is likely to cause that person or another person physical or psychological harm;\n" +
            "- For any use intended to or which has the effect of discriminating against individuals or groups based on legally protected characteristics or categories;\n" +
            "- To provide medical advice and medical results interpretation;\n" +
            "- To generate or disseminate information for the purpose to be used for administration of justice, law enforcement, immigration or asylum processes, such as predicting an individual will commit fraud/crime commitment (e.g. by text profiling, drawing causal relationships between assertions made in documents, indiscriminate and arbitrarily-targeted use).\n";

        /// <summary>
        /// Builds the tree by hand instead of from a Razor template. Each sequence number is a
        /// fixed literal that is unique within its builder and rises in source order. The
        /// renderer's diff uses these numbers to match frames between renders. When adding
        /// elements, give them new numbers in order rather than reusing or shuffling existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Page metadata comes first and sits outside PageContainer. Only HeadTitle and Descr
            // are set here, so any other MyTitle parameters keep their defaults.
            builder.OpenComponent<MyTitle>(0);
            builder.AddAttribute(1, "HeadTitle", "CreativeML Open RAIL-M License");
            builder.AddAttribute(2, "Descr", "Information about the CreativeML Open RAIL-M license");
            // Closing here ends the metadata component before the body opens, so the two are
            // siblings at the root of this page's tree.
            builder.CloseComponent();

            // PageContainer receives its whole body through the ChildContent parameter. The lambda
            // runs on the container's own builder when that container renders, not while this
            // method runs.
            builder.OpenComponent<PageContainer>(3);
            // The cast to RenderFragment is needed because AddAttribute takes an object value, and
            // a bare lambda has no type of its own. Numbering continues from 4 inside the
            // fragment. This keeps every literal in the file distinct, although each builder only
            // needs its own numbers to be consistent.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(page =>
            {
                // MudStack stacks its children vertically by default, so the two headings and the
                // body appear one above another.
                page.OpenComponent<MudStack>(5);
                // Spacing is a MudBlazor spacing step between the stacked children, not a pixel
                // count.
                page.AddAttribute(6, "Spacing", 5);
                page.AddAttribute(7, "ChildContent", (RenderFragment)(stack =>
                {
                    // Heading text goes through AddContent, which encodes it as plain text, unlike
                    // the license body further down.
                    stack.OpenComponent<MudText>(8);
                    stack.AddAttribute(9, "Typo", Typo.h3);
                    // Sequence 11 belongs to the MudText's own fragment builder, not to the stack
                    // builder that holds numbers 8 to 18.
                    stack.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, "Stable Diffusion License")));
                    stack.CloseComponent();

                    // The h4 sits under the h3 as the license's own name. Both headings pass their
                    // text as a ChildContent fragment because MudText takes its text as child
                    // content rather than as a string parameter.
                    stack.OpenComponent<MudText>(12);
                    stack.AddAttribute(13, "Typo", Typo.h4);
                    stack.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, "CreativeML Open RAIL-M")));
                    stack.CloseComponent();

                    stack.OpenComponent<MudContainer>(16);
                    // pre-wrap keeps the \n characters in LicenseText as line breaks and still
                    // wraps long paragraphs to the available width. With the default white-space,
                    // all the paragraphs would collapse into one run of text.
                    stack.AddAttribute(17, "Style", "white-space: pre-wrap;");
                    // AddMarkupContent inserts the string as raw markup without encoding it, so
                    // the text must stay free of < and & meant as plain characters.
                    stack.AddAttribute(18, "ChildContent", (RenderFragment)(container => container.AddMarkupContent(19, LicenseText)));
                    // Closes the body container. The stack's fragment then ends, and the stack
                    // itself is closed on the page builder below.
                    stack.CloseComponent();
                }));
                page.CloseComponent();
            }));
            // Every OpenComponent needs a matching CloseComponent on the same builder, in reverse
            // order of opening. This one closes the PageContainer opened at sequence 3.
            builder.CloseComponent();
        }
    }
}
