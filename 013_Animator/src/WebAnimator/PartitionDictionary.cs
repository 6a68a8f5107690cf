/*
 * Builds code-folding regions for a text snapshot from a completed LL parse, adding one outlining
 * range per top-level function body in the compilation unit. All instances share one static node
 * definition. The first constructor call creates it, marked as an implementation.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation;
using Animator.Windows.Step4d;
using System;

namespace WebAnimator
{
    class PartitionDictionary : RangeOutliningSourceBase
    {
        static OutliningNodeDefinition currentFilter;

        public PartitionDictionary(ITextSnapshot currentFilter, ILLParseData childVersion) : base(currentFilter)
        {
            if (childVersion == null)
                throw new ArgumentNullException("parseData");

            if (PartitionDictionary.currentFilter == null)
            {
                PartitionDictionary.currentFilter = new OutliningNodeDefinition("Function");
                PartitionDictionary.currentFilter.IsImplementation = true;
            }

            // If the AST is missing, is not a CompilationUnit, or has no members, the source ends
            // up with no nodes.
            CompilationUnit compilationUnit = childVersion.Ast as CompilationUnit;
            if ((compilationUnit != null) && compilationUnit.HasMembers)
            {
                foreach (FunctionDeclaration member in compilationUnit.Members)
                {
                    // Bodies lacking either offset are skipped, because a folding range needs both
                    // ends; the range spans StartOffset to EndOffset.
                    if ((member.Body != null) && (member.Body.StartOffset != null) && (member.Body.EndOffset != null))
                    {
                        AddNode(new TextRange(member.Body.StartOffset.Value, member.Body.EndOffset.Value), PartitionDictionary.currentFilter);
                    }
                }
            }
        }
    }
}
