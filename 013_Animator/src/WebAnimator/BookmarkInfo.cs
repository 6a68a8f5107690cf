/*
 * Builds code-folding regions for a SyntaxEditor document from a parse result. Each function
 * declaration among the compilation unit's members that has a known body span becomes one
 * outlining node. All nodes are added in the constructor, against the snapshot handed to the base
 * class.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation;
using Animator.Windows.Step4d;
using System;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Searching;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Windows.Input;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.RegularExpressions;

namespace WebAnimator
{
    /// <summary>
    ///  用于显示代码模块
    /// </summary>
    internal class BookmarkInfo : RangeOutliningSourceBase
    {
        /// <summary>
        /// 函数体的大纲节点定义
        /// </summary>
        static OutliningNodeDefinition outliningNodeDefinitionDefinition;

        /// <summary>
        /// 类的初始化函数  BookmarkInfo
        /// </summary>
        /// <param name="snapshot"> 文本快照 </param>
        /// <param name="parseData">分析的数据</param>
        public BookmarkInfo(ITextSnapshot snapshot, ILLParseData parseData) : base(snapshot)
        {
            // A null parse result is rejected at once, while a non-null one whose AST is not a
            // CompilationUnit simply yields no nodes.
            if (parseData == null)
                throw new ArgumentNullException("parseData");

            // The definition is static and created on first construction, so the nodes of every
            // instance share one "Function" definition marked as implementation.
            if (outliningNodeDefinitionDefinition == null)
            {
                outliningNodeDefinitionDefinition = new OutliningNodeDefinition("Function");
                outliningNodeDefinitionDefinition.IsImplementation = true;
            }

            CompilationUnit compilationUnit = parseData.Ast as CompilationUnit;
            if (compilationUnit != null)
            {
                if (compilationUnit.HasMembers)
                {
                    // foreach casts each member to FunctionDeclaration, so members are expected to
                    // be functions; any other member type throws InvalidCastException.
                    foreach (FunctionDeclaration wannabeFunction in compilationUnit.Members)
                    {
                        // A body lacking either offset gets no node, because a range needs both
                        // ends.
                        if ((wannabeFunction.Body != null) && (wannabeFunction.Body.StartOffset.HasValue) && (wannabeFunction.Body.EndOffset.HasValue))
                        {
                            AddNode(new TextRange(wannabeFunction.Body.StartOffset.Value, wannabeFunction.Body.EndOffset.Value), outliningNodeDefinitionDefinition);
                        }
                    }
                }
            }
        }
    }
}
