/*
 * Builds collapsible outlining regions for a syntax editor from a parsed syntax tree. When the
 * tree's root is a compilation unit, each member is taken as a function declaration and its body
 * becomes one range over the snapshot. A single outlining node definition is created on the first
 * construction and then shared by every instance through a static field.
 */
using Animator.Windows.Step4d;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing.LLParser;
using System;

namespace WebAnimator
{
    internal class FunctionOutliningSource : RangeOutliningSourceBase
    {
        static OutliningNodeDefinition functionDefinition;

        public FunctionOutliningSource(ITextSnapshot snapshot, ILLParseData parseData) : base(snapshot)
        {
            if (parseData == null)
                throw new ArgumentNullException("parseData");

            if (functionDefinition == null) {
                // Create outlining node definition
                functionDefinition = new OutliningNodeDefinition("Function");
                functionDefinition.IsImplementation = true;
            }

            // Add a node for the body of each function
            if (parseData.Ast is CompilationUnit compileA) {
                if (compileA.HasMembers) {
                    foreach (FunctionDeclaration fd in compileA.Members) {
                        // A range needs both ends, so bodies without a start or end offset are
                        // skipped.
                        if (fd.Body != null && fd.Body.StartOffset.HasValue && fd.Body.EndOffset.HasValue) {
                            // Create node for code outlining
                            AddNode(new TextRange(fd.Body.StartOffset.Value, fd.Body.EndOffset.Value), functionDefinition);
                        }
                    }
                }
            }
        }
    }
}
