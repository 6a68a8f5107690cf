/*
 * Builds collapsible outlining regions for a syntax editor from parsed data, one region per
 * function body. A function gets a region only if it has a body with known start and end offsets.
 * Every region uses a single static "Function" node definition marked as implementation.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation;
using Animator.Windows.Step4d;

namespace WebAnimator
{
    internal class DialogFactory : RangeOutliningSourceBase
    {
        /// <summary>
        /// Created on first construction and then shared by every instance.
        /// </summary>
        private static OutliningNodeDefinition functionNodeDefinition;

        public DialogFactory(ITextSnapshot snapshot, ILLParseData parseData) : base(snapshot)
        {
            if (parseData == null)
            {
                throw new System.ArgumentNullException("parseData");
            }
            if (functionNodeDefinition == null)
            {
                functionNodeDefinition = new OutliningNodeDefinition("Function");
                functionNodeDefinition.IsImplementation = true;
            }
            // If the parse tree is not a CompilationUnit, the cast yields null and no regions are
            // added.
            CompilationUnit compilationUnit = parseData.Ast as CompilationUnit;
            {
                if ((compilationUnit != null) && compilationUnit.HasMembers)
                {
                    // Every member is cast to FunctionDeclaration, so any other member type throws
                    // InvalidCastException.
                    foreach (FunctionDeclaration declaration in compilationUnit.Members)
                    {
                        if (declaration.Body != null && declaration.Body.StartOffset.HasValue && declaration.Body.EndOffset.HasValue)
                        {
                            AddNode(new TextRange(declaration.Body.StartOffset.Value, declaration.Body.EndOffset.Value), functionNodeDefinition);
                        }
                    }
                }
            }
        }
    }
}
