/*
 * Builds collapsible outlining regions for a syntax editor snapshot from its parse result. Each
 * function declaration in the parsed compilation unit whose body has both start and end offsets
 * gets a range node spanning that body. All instances share one static "Function" node definition,
 * which is created on first construction and flagged as implementation.
 */
using System;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation;
using Animator.Windows.Step4d;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Parsing;

namespace WebAnimator
{
    class DirectorySerializer : RangeOutliningSourceBase
    {
        private static OutliningNodeDefinition functionDefinition;

        public DirectorySerializer(ITextSnapshot snapshot, ILLParseData parseData) : base(snapshot)
        {
            // A null parse result is rejected before the shared definition or any nodes are
            // touched.
            if(parseData == null)
            {
                throw new ArgumentNullException("parseData");
            }
            // The lazy setup runs once, and later instances reuse the same definition object.
            if(DirectorySerializer.functionDefinition == null)
            {
                DirectorySerializer.functionDefinition = new OutliningNodeDefinition("Function");
                DirectorySerializer.functionDefinition.IsImplementation = true;
            }
            // If the tree is not a compilation unit or has no members, no regions are added.
            if(parseData.Ast is CompilationUnit unit && unit.HasMembers)
            {
                foreach (FunctionDeclaration item in unit.Members)
                {
                    // Bodies without a known start or end offset are skipped rather than given a
                    // partial range.
                    if(item.Body != null && item.Body.StartOffset.HasValue && item.Body.EndOffset.HasValue)
                    {
                        AddNode(new TextRange(item.Body.StartOffset.Value, item.Body.EndOffset.Value), DirectorySerializer.functionDefinition);
                    }
                }
            }
        }
    }
}
