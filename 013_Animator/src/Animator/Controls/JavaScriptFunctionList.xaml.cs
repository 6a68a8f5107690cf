/*
 * Lists the JavaScript functions of the Project in DataContext. It adds functions under the first
 * free numbered name, deletes non-globals functions after a Yes confirmation, and raises
 * FunctionDoubleClicked so the host can open a function, either for the selected item on a
 * double-click or for the item whose edit button was pressed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Animator.Model;
using Animator.Events;
using Animator.Properties;
using Animator.Windows;
using Animator.Classes;

namespace Animator.Controls
{
	/// <summary>
	/// Interaction logic for JavaScriptFunctionList.xaml
	/// </summary>
	public partial class JavaScriptFunctionList : UserControl
	{
		public JavaScriptFunctionList()
		{
			InitializeComponent();
		}

		private Project CurrentProject { get { return DataContext as Project; } }

		public event EventHandler<GenericEventArgs<JavaScriptFunction>> FunctionDoubleClicked;

		/// <summary>
		/// Reuses the click handler, which ignores its arguments, so null is passed for both.
		/// </summary>
		public void AddFunction()
		{
			addFunction_Click(null, null);
		}

		private void addFunction_Click(object sender, RoutedEventArgs e)
		{
			if (CurrentProject == null) return;

			JavaScriptFunction function = new JavaScriptFunction();

			// Tries prefix1, prefix2 and so on until a name is unused; if the first two exist, the
			// third is chosen. The empty start forces at least one pass.
			int i = 0;
			string functionName = "";

			while (functionName == "" || ExistsFunction(CurrentProject.JavaScriptProject, functionName))
			{
				++i;
				functionName = (Animator.Properties.Resources.FunctionPre) + i.ToString();
			}
			
			function.Name = functionName;
			function.Text = "alert(" + Constants.ScriptClassName + "._currentScene.BackgroundColor);";
			CurrentProject.JavaScriptProject.Functions.Add(function);
		}

		private void delFunction_Click(object sender, RoutedEventArgs e)
		{


			Button btn = sender as Button;
			JavaScriptFunction function = btn?.DataContext as JavaScriptFunction;

			if (CurrentProject == null) return;

			// The globals section can never be deleted, and removal happens only on a Yes answer.
			if (function != null && !function.IsGlobalsSection)
			{
                MessageWindow mx = new MessageWindow(
					true,
					true,
					false,
					false,
					Animator.Properties.Resources.JSDeleteCaption,
					Animator.Properties.Resources.JSDeleteBody

					);
				mx.ShowDialog();
				if (mx.Result == MessageBoxResult.Yes)
				CurrentProject.JavaScriptProject.Functions.Remove(function);
			}
		}

		/// <summary>
		/// Linear scan using ordinal, case-sensitive name comparison.
		/// </summary>
		private bool ExistsFunction(
			JavaScriptProject js,
			string name
		)
		{
			foreach (var f in js.Functions)
			{
				if (f.Name == name) return true;
			}
			return false;
		}

		private void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			OpenFunction();
		}

		private void OpenFunction()
		{
			if (CurrentProject == null || FocusedFunction == null) return;
			if (FunctionDoubleClicked != null)
				FunctionDoubleClicked(this, new GenericEventArgs<JavaScriptFunction>(FocusedFunction));
		}

		private void editFunction_Click(object sender, RoutedEventArgs e)
		{
			Button btn = sender as Button;
			JavaScriptFunction function = btn?.DataContext as JavaScriptFunction;

			if (FunctionDoubleClicked != null && function != null) FunctionDoubleClicked(this, new GenericEventArgs<JavaScriptFunction>(function));
		}

		/// <summary>
		/// The item at the selected index, or null when nothing is selected or the item is not a
		/// JavaScriptFunction.
		/// </summary>
		public JavaScriptFunction FocusedFunction
		{
			get
			{
				if (listBox.SelectedIndex >= 0) return listBox.Items[listBox.SelectedIndex] as JavaScriptFunction;
				return null;
			}
		}
	}
}
