/*
 * Builds code-folding ranges for a syntax editor from a parse result, all during construction.
 * When the parse tree is a compilation unit with members, each member's body becomes one
 * collapsible range, all tagged with one shared node definition.
 */
using System;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation;
using Animator.Windows.Step4d;
namespace WebAnimator
{
    class OutlineEditor : RangeOutliningSourceBase
    {
        private static OutliningNodeDefinition functionDefinition;
        public OutlineEditor(ITextSnapshot snapshot, ILLParseData parseData) : base(snapshot)
        {
            if (parseData == null)
                throw new ArgumentNullException("parseData");
            // Created on the first construction only and reused afterwards, so every range from
            // every instance refers to the same definition.
            if (OutlineEditor.functionDefinition == null)
            {
                OutlineEditor.functionDefinition = new OutliningNodeDefinition("Function");
                OutlineEditor.functionDefinition.IsImplementation = true;
            }
            CompilationUnit compilationUnit = parseData.Ast as CompilationUnit;
            if (compilationUnit != null && compilationUnit.HasMembers)
            {
                foreach (FunctionDeclaration member in compilationUnit.Members)
                {
                    // Bodies missing a start or end offset are skipped rather than producing a
                    // partial range.
                    if (member.Body != null && member.Body.StartOffset.HasValue && member.Body.EndOffset.HasValue)
                    {
                        this.AddNode(new TextRange(member.Body.StartOffset.Value, member.Body.EndOffset.Value), OutlineEditor.functionDefinition);
                    }
                }
            }
        }
    }
}
