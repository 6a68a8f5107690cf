/*
 * Builds outlining nodes for an Actipro SyntaxEditor snapshot by walking the parsed compilation
 * unit's members and adding one node over each function body that has both offsets.
 */
using System;

namespace WebAnimator
{
	internal class PaneCollection : ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation.RangeOutliningSourceBase
	{
		private static ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation.OutliningNodeDefinition functionDefinition;

		public PaneCollection(ActiproSoftware.Text.ITextSnapshot snapshot, ActiproSoftware.Text.Parsing.LLParser.ILLParseData parseData)
			: base(snapshot)
		{
			if (parseData == null)
				throw new ArgumentNullException("parseData");

			// Created on the first construction and shared by all later instances through the
			// static field.
			if (functionDefinition == null)
			{
				functionDefinition = new ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation.OutliningNodeDefinition("Function");
				functionDefinition.IsImplementation = true;
			}

			Animator.Windows.Step4d.CompilationUnit unit = parseData.Ast as Animator.Windows.Step4d.CompilationUnit;
			// An AST of another type, or one with no members, leaves the source with no nodes.
			if (unit == null || !unit.HasMembers)
				return;

			// The typed loop variable casts each member, so a member of another type throws
			// InvalidCastException.
			foreach (Animator.Windows.Step4d.FunctionDeclaration function in unit.Members)
			{
				bool hasRange = function.Body != null
					&& function.Body.StartOffset.HasValue
					&& function.Body.EndOffset.HasValue;
				if (hasRange)
				{
					AddNode(new ActiproSoftware.Text.TextRange(function.Body.StartOffset.Value, function.Body.EndOffset.Value), functionDefinition);
				}
			}
		}
	}
}
