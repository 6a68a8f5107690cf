/*
 * Keeps a property panel in step with the elements selected in one scene's storyboard. It reads
 * each property of the selection at the time pointer's current time and shows either a value all
 * selected elements share or a dimmed default when they differ; edits are written back through
 * AnimationHelper inside a MonitoredUndo batch. InjectDependencies must run before any refresh or
 * write: it subscribes to the selection service, the time pointer, the scene's elements, the
 * storyboard's animations and their keyframes, and RemoveDependencies detaches the same handlers.
 * Model events lead to RefreshProperties, and control events lead to SaveChanges or the
 * Set...Value writers; the _isLoading and _isSelectionChanged flags stop each path from setting
 * off the other. While a single text element is in edit mode, the text formatting controls drive
 * the embedded browser through JavaScript instead of the model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Animator.Classes;
using Animator.Events;
using Animator.Model;
using Animator.View;
using Animator.Windows;
using MonitoredUndo;
using Xceed.Wpf.Toolkit;

namespace Animator.Controls
{
	/// <summary>Interaktionslogik für PropertiesControl.xaml</summary>
	public partial class PropertiesControl : UserControl
	{
		private SelectionService _selectionService;
		private Project _project;
		private Scene _activeScene;
		private Storyboard _mainStoryboard;
		private TimePointer _timePointer;
		private CEF.CefSharpBrowser _browser;
		/// <summary>
		/// Maps an element Id to its Element for every element of the active scene; filled in
		/// InjectDependencies and kept current by Elements_CollectionChanged. Reads and writes look
		/// elements up by ElementView.Id, so a selected view whose Id is not a key here makes the
		/// indexer throw KeyNotFoundException.
		/// </summary>
		private Dictionary<Guid, Element> _userControl_ElementPropertiesDict;
		/// <summary>
		/// Every keyframe collection this control has subscribed to, kept so RemoveDependencies can
		/// detach KeyFrames_CollectionChanged from each one.
		/// </summary>
		private List<ObservableCollection<KeyFrame>> _keyFrameCollections;
		/// <summary>
		/// Every keyframe that has kf_PropertyChanged attached, tracked for the same detach step.
		/// </summary>
		private List<KeyFrame> _keyFrames;
		/// <summary>
		/// Every element that has el_PropertyChanged attached, tracked for the same detach step.
		/// </summary>
		private List<Element> _elements;
		/// <summary>
		/// Turns the color strings stored on the model, such as "#FF0000", into Color values for
		/// the color pickers; ConvertFrom throws if a string cannot be parsed.
		/// </summary>
		private ColorConverter _colorConverter;
		private ObservableCollection<Scene> _scenes;
		/// <summary>
		/// Assigned from outside; the writers read its IsInRecordMode for each element to choose
		/// between AnimationHelper's record-mode and normal-mode setters, so it must be set before
		/// the first edit.
		/// </summary>
		public MainWindow mainWindow;
		private UserControlBorderViewModel _viewModel;
		/// <summary>
		/// Last real font chosen in the font combo box; restored when the user picks the load-more
		/// entry, so that entry does not stay selected.
		/// </summary>
		private object _lastFontSelection;

		/// <summary>
		/// True while this control writes to the model. The element and keyframe events raised by
		/// that write reach RefreshProperties and UpdateTextToolbar, which then return at once, so
		/// the panel is not reloaded in the middle of its own edit.
		/// </summary>
		private bool _isSelectionChanged = false;
		/// <summary>
		/// True while controls are being filled from the model. Every writer returns early then, so
		/// ValueChanged and TextChanged events caused by loading do not write the loaded values
		/// back. It starts out true, so nothing is written before InjectDependencies.
		/// </summary>
		private bool _isLoading = true;
		private bool _isSceneRefreshSuspended = false;
		private bool _isRefreshing = true;
		/// <summary>
		/// When set, element property changes no longer reload the panel.
		/// </summary>
		private bool _ignoreElementChanges = false;
		/// <summary>
		/// True only between InjectDependencies and RemoveDependencies; the writers require it, so
		/// no edit reaches a scene the panel is no longer attached to.
		/// </summary>
		private bool _hasContainer = false;
		/// <summary>
		/// Guards InjectDependencies against a second call and makes RemoveDependencies do nothing
		/// when nothing was injected.
		/// </summary>
		private bool _isDependenciesInjected = false;

		public PropertiesControl()
		{
			this.InitializeComponent();

			_colorConverter = new ColorConverter();
			_keyFrameCollections = new List<ObservableCollection<KeyFrame>>();
			_elements = new List<Element>();
			_keyFrames = new List<KeyFrame>();


			// The border editor binds to its own view model;
			// userControlBorderViewModel_PropertyChanged turns that view model's PropertyChanged
			// events into model writes.
			_viewModel = new UserControlBorderViewModel();
			userControlBorder.DataContext = _viewModel;

			_viewModel.PropertyChanged += userControlBorderViewModel_PropertyChanged;
		}

		/// <summary>Highlights the label of a property that is animated</summary>
		private static SolidColorBrush m_BrushAnimationHighlight =
			new SolidColorBrush(Color.FromRgb(0xee, 0xe7, 0xa1));

		#region public Event ElementPropertiesChanged

		/// <summary>
		/// Raised by the writers from inside their try block, so subscribers run while the undo
		/// batch is still open and _isSelectionChanged is still true.
		/// </summary>
		public event EventHandler ElementPropertiesChanged;

		#endregion

		#region private void userControlBorderViewModel_PropertyChanged

		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void userControlBorderViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Ignores notifications caused by loading: RefreshProperties sets _isLoading while it
			// fills the view model, so those assignments are not written back.
			if (_isLoading) return;

			// Maps each view model property name to the matching model property. Border styles are
			// stored as the lower-cased name of StyleDef; thickness, padding and radius are stored
			// as doubles; colors go through SetColorValue, which stores "#RRGGBB".
			if (e.PropertyName == "BorderStyle_Left")
				SetPropertyValue(_viewModel.BorderStyle_Left.StyleDef.ToString().ToLower(), "BorderStyleLeft");
			else if (e.PropertyName == "BorderStyle_Top")
				SetPropertyValue(_viewModel.BorderStyle_Top.StyleDef.ToString().ToLower(), "BorderStyleTop");
			else if (e.PropertyName == "BorderStyle_Right")
				SetPropertyValue(_viewModel.BorderStyle_Right.StyleDef.ToString().ToLower(), "BorderStyleRight");
			else if (e.PropertyName == "BorderStyle_Bottom")
				SetPropertyValue(_viewModel.BorderStyle_Bottom.StyleDef.ToString().ToLower(), "BorderStyleBottom");

			else if (e.PropertyName == "Thickness_Left")
				SetPropertyValue(Convert.ToDouble(_viewModel.Thickness_Left), "BorderWidthLeft");
			else if (e.PropertyName == "Thickness_Top")
				SetPropertyValue(Convert.ToDouble(_viewModel.Thickness_Top), "BorderWidthTop");
			else if (e.PropertyName == "Thickness_Right")
				SetPropertyValue(Convert.ToDouble(_viewModel.Thickness_Right), "BorderWidthRight");
			else if (e.PropertyName == "Thickness_Bottom")
				SetPropertyValue(Convert.ToDouble(_viewModel.Thickness_Bottom), "BorderWidthBottom");

			else if (e.PropertyName == "Color_Left")
				SetColorValue(_viewModel.Color_Left, "BorderColorLeft");
			else if (e.PropertyName == "Color_Top")
				SetColorValue(_viewModel.Color_Top, "BorderColorTop");
			else if (e.PropertyName == "Color_Right")
				SetColorValue(_viewModel.Color_Right, "BorderColorRight");
			else if (e.PropertyName == "Color_Bottom")
				SetColorValue(_viewModel.Color_Bottom, "BorderColorBottom");

			else if (e.PropertyName == "Padding_Left")
				SetPropertyValue(Convert.ToDouble(_viewModel.Padding_Left.Value), "PaddingLeft");
			else if (e.PropertyName == "Padding_Top")
				SetPropertyValue(Convert.ToDouble(_viewModel.Padding_Top.Value), "PaddingTop");
			else if (e.PropertyName == "Padding_Right")
				SetPropertyValue(Convert.ToDouble(_viewModel.Padding_Right.Value), "PaddingRight");
			else if (e.PropertyName == "Padding_Bottom")
				SetPropertyValue(Convert.ToDouble(_viewModel.Padding_Bottom.Value), "PaddingBottom");

			else if (e.PropertyName == "Radius_TopLeft")
				SetPropertyValue(Convert.ToDouble(_viewModel.Radius_TopLeft.Value), "BorderRadiusTopLeft");
			else if (e.PropertyName == "Radius_TopRight")
				SetPropertyValue(Convert.ToDouble(_viewModel.Radius_TopRight.Value), "BorderRadiusTopRight");
			else if (e.PropertyName == "Radius_BottomRight")
				SetPropertyValue(Convert.ToDouble(_viewModel.Radius_BottomRight.Value), "BorderRadiusBottomRight");
			else if (e.PropertyName == "Radius_BottomLeft")
				SetPropertyValue(Convert.ToDouble(_viewModel.Radius_BottomLeft.Value), "BorderRadiusBottomLeft");

			// Runs for every property name, including names no branch above matches, so the label
			// colors follow the latest write.
			UpdateAnimationHighlights();
		}

		#endregion

		#region public void SetProject

		/// <param name="project"></param>
		public void SetProject(Project project)
		{
			// The project is kept so RemoveProject can detach Scenes_CollectionChanged and so the
			// image handlers can add and remove image resources.
			_project = project;
			_project.Scenes.CollectionChanged += Scenes_CollectionChanged;

			// _scenes is a fresh copy of project.Scenes as it is now; later additions and removals
			// are mirrored into it by Scenes_CollectionChanged.
			_scenes = new ObservableCollection<Scene>();
			foreach (var scene in project.Scenes)
			{
				_scenes.Add(scene);
			}

			// The background editor receives the same project; RemoveProject makes the matching
			// call on it.
			userControlBackground.SetProject(project);
		}

		#endregion

		#region public void RemoveProject

		public void RemoveProject()
		{
			// Can be called without a project: the handler is detached only when a project was
			// set, and the mirrored scene list is emptied, not replaced.
			if (_project != null)
			{
				_project.Scenes.CollectionChanged -= Scenes_CollectionChanged;
				_project = null;
			}

			if (_scenes != null)
				_scenes.Clear();

			userControlBackground.RemoveProject();
		}

		#endregion

		#region private void project_PropertyChanged
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void project_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}
		#endregion

		#region private void Scenes_CollectionChanged

		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Scenes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Mirrors a change of the project's scenes into _scenes: new scenes are appended and
			// removed scenes are removed by reference.
			if (e.NewItems != null)
			{
				foreach (Scene scene in e.NewItems)
				{
					_scenes.Add(scene);
				}
			}

			if (e.OldItems != null)
			{
				foreach (Scene scene in e.OldItems)
				{
					_scenes.Remove(scene);
				}
			}
		}
		#endregion



		#region public void RemoveDependencies

		/// <summary>Called from MdiChild.Dispose()</summary>
		public void RemoveDependencies()
		{
			// Does nothing unless InjectDependencies ran; otherwise every handler it attached is
			// detached below.
			if (_isDependenciesInjected == false) return;

			// Cleared first, so the writers reject edits while the handlers are being taken down.
			_hasContainer = false;

			_selectionService.ElementSelectionChanged -= selectionService_SelectionChanged;
			_timePointer.CurrentTimeChanged -= timePointer_CurrentTimeChanged;
			_activeScene.Elements.CollectionChanged -= Elements_CollectionChanged;
			_mainStoryboard.Animations.CollectionChanged -= Animations_CollectionChanged;

			// Uses the tracked lists rather than the scene's current collections, so the elements,
			// keyframes and keyframe collections detached are exactly the ones that were
			// subscribed.
			foreach (Element el in _elements)
			{
				el.PropertyChanged -= el_PropertyChanged;
			}
			_elements.Clear();

			foreach (KeyFrame kf in _keyFrames)
			{
				kf.PropertyChanged -= kf_PropertyChanged;
			}
			_keyFrames.Clear();

			foreach (ObservableCollection<KeyFrame> kfs in _keyFrameCollections)
			{
				kfs.CollectionChanged -= KeyFrames_CollectionChanged;
			}
			_keyFrameCollections.Clear();

			// From here on InjectDependencies may be called again, for instance with another scene
			// or storyboard.
			_isDependenciesInjected = false;

			_activeScene = null;
			_mainStoryboard = null;
		}
		#endregion

		#region public void InjectDependencies

		/// <param name="selectionService"></param>
		/// <param name="scene"></param>
		/// <param name="storyboard"></param>
		/// <param name="timePointer"></param>
		/// <param name="webControl"></param>
		public void InjectDependencies(SelectionService selectionService, Scene scene, Storyboard storyboard, TimePointer timePointer, CEF.CefSharpBrowser webControl)
		{
			// A second call without RemoveDependencies in between throws; otherwise the handlers
			// below would be attached twice.
			if (_isDependenciesInjected)
				throw new Exception("Für Eigenschaftenfenster kann nur einmal InjectDependencies() aufgerufen werden.");

			_selectionService = selectionService;
			_activeScene = scene;

			_timePointer = timePointer;
			_mainStoryboard = storyboard;
			_browser = webControl;

			// The video and audio editors read the same time pointer as this panel.
			userControlVideo.TimePointer = timePointer;
			userControlAudio.TimePointer = timePointer;

			// Built anew for each injection from the scene's elements; when two elements share an
			// Id, only the first is kept.
			_userControl_ElementPropertiesDict = new Dictionary<Guid, Element>();

			foreach (Element el in scene.Elements)
			{
				el.PropertyChanged += el_PropertyChanged; //removed in RemoveDependencies()
				_elements.Add(el);

				if (!_userControl_ElementPropertiesDict.ContainsKey(el.Id))
					_userControl_ElementPropertiesDict.Add(el.Id, el);

			}

			// For every existing animation, both its keyframe collection and each keyframe in it
			// are subscribed, so adding or removing a keyframe, or changing a keyframe's value,
			// refreshes the panel.
			foreach (Animation animation in storyboard.Animations)
			{
				animation.KeyFrames.CollectionChanged += KeyFrames_CollectionChanged;
				_keyFrameCollections.Add(animation.KeyFrames);
				foreach (KeyFrame kf in animation.KeyFrames)
				{
					kf.PropertyChanged += kf_PropertyChanged; //removed in RemoveDependencies()
					_keyFrames.Add(kf);
				}
			}

			// The event handlers are attached after the tracking lists are filled, and
			// RemoveDependencies detaches the same four.
			selectionService.ElementSelectionChanged += selectionService_SelectionChanged;
			scene.Elements.CollectionChanged += Elements_CollectionChanged;
			storyboard.Animations.CollectionChanged += Animations_CollectionChanged;
			timePointer.CurrentTimeChanged += timePointer_CurrentTimeChanged;


			// While the controls are reset to neutral values, _isLoading keeps their ValueChanged
			// handlers from writing those zeros into the model; _hasContainer is also still false
			// at this point.
			_isLoading = true;

			/*Element Position and Size*/
			udLeft.Value = 0;
			udTop.Value = 0;
			udWidth.Value = 0;
			udHeight.Value = 0;
			// SetValueState with false dims a control, the same look used for mixed values.
			SetValueState(udLeft, false);
			SetValueState(udTop, false);
			SetValueState(udWidth, false);
			SetValueState(udHeight, false);

			/*Rotation*/
			udRotateX.Value = 0;
			udRotateY.Value = 0;
			udRotateZ.Value = 0;

			/*Element Opacity*/
			tbDeckkaft.Value = 1;
			SetValueState(tbDeckkaft, false);

			InitializeSelection(selectionService);

			_isLoading = false;

			_isRefreshing = false;
			_isDependenciesInjected = true;


			// _hasContainer is set last, after _isLoading is cleared, so the writers accept edits
			// only once all subscriptions and resets are done.
			_hasContainer = true;
			RefreshScene();
		}
		#endregion

		#region private void InitializeSelection

		/// <param name="selectionService"></param>
		private void InitializeSelection(SelectionService selectionService)
		{
		}

		#endregion

		#region Model Event Handler

		private void scene_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RefreshScene();
		}

		/// <summary>
		/// Moving the time pointer reloads every value, since each read evaluates the storyboard at
		/// _timePointer.CurrentTime.
		/// </summary>
		private void timePointer_CurrentTimeChanged(object sender, EventArgs e)
		{
			RefreshProperties();
		}

		/// <summary>
		/// For a new animation only its keyframe collection is subscribed here; its keyframes are
		/// subscribed as KeyFrames_CollectionChanged reports them.
		/// </summary>
		private void Animations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (Animation animation in e.NewItems)
				{
					animation.KeyFrames.CollectionChanged += KeyFrames_CollectionChanged;
					_keyFrameCollections.Add(animation.KeyFrames);
				}
			}

			// For a removed animation, the collection handler is detached and the collection is
			// dropped from the tracked list.
			if (e.OldItems != null)
			{
				foreach (Animation animation in e.OldItems)
				{
					animation.KeyFrames.CollectionChanged -= KeyFrames_CollectionChanged;
					_keyFrameCollections.Remove(animation.KeyFrames);
				}
			}
		}

		/// <summary>
		/// Keeps _keyFrames in step with keyframes added to or removed from any subscribed
		/// animation: kf_PropertyChanged is attached for each added keyframe and detached for each
		/// removed one.
		/// </summary>
		private void KeyFrames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (KeyFrame kf in e.NewItems)
				{
					kf.PropertyChanged += kf_PropertyChanged;
					_keyFrames.Add(kf);
				}
			}

			if (e.OldItems != null)
			{
				foreach (KeyFrame kf in e.OldItems)
				{
					kf.PropertyChanged -= kf_PropertyChanged;
					_keyFrames.Remove(kf);
				}
			}
		}

		private void kf_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change of KeyValue reloads the panel; other keyframe property changes are
			// ignored.
			if (e.PropertyName == "KeyValue")
				RefreshProperties();
		}

		/// <summary>
		/// Keeps the element list, the Id dictionary and the el_PropertyChanged subscription in
		/// step with the scene's element collection.
		/// </summary>
		private void Elements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (Element el in e.NewItems)
				{
					el.PropertyChanged += el_PropertyChanged;
					_elements.Add(el);

					if (!_userControl_ElementPropertiesDict.ContainsKey(el.Id))
						_userControl_ElementPropertiesDict.Add(el.Id, el);
				}
			}

			if (e.OldItems != null)
			{
				foreach (Element el in e.OldItems)
				{
					el.PropertyChanged -= el_PropertyChanged;
					_elements.Remove(el);

					if (_userControl_ElementPropertiesDict.ContainsKey(el.Id))
						_userControl_ElementPropertiesDict.Remove(el.Id);
				}
			}
		}

		private void el_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Unless _ignoreElementChanges is set, a property change on any element of the scene
			// reloads the panel, even when that element is not selected.
			if (_ignoreElementChanges) return;

			RefreshProperties();
		}

		private void selectionService_SelectionChanged(object sender, EventArgs e)
		{
			// In text edit mode the toolbar is read from the formatting at the browser's cursor;
			// otherwise the model values are reloaded. UpdateTextToolbar is async and not awaited,
			// so its browser queries complete after this handler has moved on.
			if (IsTextInEditMode())
				UpdateTextToolbar();
			else
				RefreshProperties();

			// With nothing selected the panel is disabled and the method stops, so the group
			// visibilities below keep their previous state.
			int count = _selectionService.CurrentSelection.Count;
			stackPanelProperties.IsEnabled = count > 0;
			if (count == 0)
				return;

			// The geometry group is shown only when every selected view holds an EGeometry; one
			// other element in the selection hides it.
			bool allGeometry = true;
			foreach (ElementView ev in _selectionService.CurrentSelection)
			{
				if (!(ev.Element is EGeometry))
				{
					allGeometry = false;
					break;
				}
			}

			// The media editors apply only to a selection of exactly one element; with several
			// selected, single stays null and all three editors are collapsed.
			ElementView single = null;
			if (_selectionService.CurrentSelection.Count() == 1)
				single = _selectionService.CurrentSelection.First() as ElementView;

			bool isVideo = single != null && single.Element is EVideo;
			bool isSound = single != null && single.Element is ESound;
			bool isYoutube = single != null && single.Element is EYoutube;

			groupBoxGeometry.Visibility = allGeometry ? Visibility.Visible : Visibility.Collapsed;
			userControlVideo.Visibility = isVideo ? Visibility.Visible : Visibility.Collapsed;
			userControlAudio.Visibility = isSound ? Visibility.Visible : Visibility.Collapsed;
			userControlYoutube.Visibility = isYoutube ? Visibility.Visible : Visibility.Collapsed;

			if (isVideo)
			{
				userControlVideo.DataContext = single;
				// A Playing animation is fetched or created only when the active storyboard is the
				// main storyboard; otherwise PlayingAnimation keeps whatever it had before.
				if (_mainStoryboard.IsMainStoryboard)
					userControlVideo.PlayingAnimation = AnimationHelper.GetOrCreateAnimation(_mainStoryboard, single.Element, "Playing", true, null);
			}
			else if (isSound)
			{
				userControlAudio.DataContext = single;
				if (_mainStoryboard.IsMainStoryboard)
					userControlAudio.PlayingAnimation = AnimationHelper.GetOrCreateAnimation(_mainStoryboard, single.Element, "Playing", true, null);
			}
			else if (isYoutube)
			{
				// The EYoutube editor binds to the Element itself, while the video and audio
				// editors bind to the ElementView.
				userControlYoutube.DataContext = single.Element;
			}
		}

		/// <summary>Reads the formatting at the cursor of the text editor into the text toolbar</summary>
		private async void UpdateTextToolbar()
		{
			// Returns early while this control is writing, and when text edit mode is no longer
			// active.
			if (_isSelectionChanged) return;
			if (!IsTextInEditMode()) return;

			// Each toggle takes its state from document.queryCommandState in the browser, which
			// reports the formatting at the current caret or text selection; the queries run one
			// after another.
			btBold.IsChecked = await _browser.DoExecuteJSAsBool("document.queryCommandState(\"bold\");", null);
			btItalic.IsChecked = await _browser.DoExecuteJSAsBool("document.queryCommandState(\"italic\");", null);
			btUnderline.IsChecked = await _browser.DoExecuteJSAsBool("document.queryCommandState(\"underline\");", null);
			btTextAlignLeft.IsChecked = await _browser.DoExecuteJSAsBool("document.queryCommandState(\"justifyleft\");", null);
			btTextAlignRight.IsChecked = await _browser.DoExecuteJSAsBool("document.queryCommandState(\"justifyright\");", null);
			btTextAlignCenter.IsChecked = await _browser.DoExecuteJSAsBool("document.queryCommandState(\"justifycenter\");", null);
			btTextAlignJustify.IsChecked = await _browser.DoExecuteJSAsBool("document.queryCommandState(\"justifyfull\");", null);

			object fontResult = await _browser.ExecuteJS("document.queryCommandValue(\"fontname\");", null);
			// A null result becomes an empty name, and single quotes at both ends are trimmed, so
			// "'My Font'" becomes My Font before it is compared with the names in the combo box.
			// Without a match, the combo box selection is left as it is.
			string fontName = (fontResult == null ? "" : fontResult.ToString()).Trim('\'');
			foreach (FontViewModel font in comboBox_FontFamily.Items)
			{
				if (font.Name.Equals(fontName))
				{
					comboBox_FontFamily.SelectedValue = font;
					break;
				}
			}

			try
			{
				// The color is expected in the form "rgb(r, g, b)": for "rgb(255, 0, 0)" the
				// replacements leave "255, 0, 0", Split gives "255", " 0" and " 0", and
				// Convert.ToByte accepts the leading spaces. A null result, any other format or a
				// component above 255 throws, and the picker falls back to black.
				object colorResult = await _browser.ExecuteJS("document.queryCommandValue(\"forecolor\");", null);
				string[] rgb = colorResult.ToString().Replace("rgb(", "").Replace(")", "").Split(',');
				colorPickerTextColor.SelectedColor = Color.FromRgb(Convert.ToByte(rgb[0]), Convert.ToByte(rgb[1]), Convert.ToByte(rgb[2]));
			}
			catch (Exception)
			{
				colorPickerTextColor.SelectedColor = Colors.Black;
			}
		}

		#endregion

		#region Animation Highlights

		/// <summary>Highlights the labels of all properties that are animated for the current selection</summary>
		private void UpdateAnimationHighlights()
		{
			// Only the ElementView items of the selection count. Every label is recomputed, so one
			// call fully resets the highlight colors.
			IEnumerable<ElementView> selection = _selectionService.CurrentSelection.OfType<ElementView>();

			// Left and Top are also highlighted when a Bézier animation exists; RefreshProperties
			// disables position editing for that case as well.
			UpdateAnimationHighlight(selection, labelLeft, "Left", "Bézier");
			UpdateAnimationHighlight(selection, labelTop, "Top", "Bézier");
			UpdateAnimationHighlight(selection, labelWidth, "Width");
			UpdateAnimationHighlight(selection, labelHeight, "Height");
			UpdateAnimationHighlight(selection, labelZIndex, "ZIndex");

			// The background and border editors expose their own labels; a border label is
			// highlighted when any of its four sides is animated.
			SetControlAnimationState(userControlBackground.labelColor, IsAnimated(selection, "BackgroundColor"));
			SetControlAnimationState(userControlBackground.labelGradientColor1, IsAnimated(selection, "GradientColor1"));
			SetControlAnimationState(userControlBackground.labelGradientColor2, IsAnimated(selection, "GradientColor2"));
			SetControlAnimationState(userControlBackground.labelGradientAngle, IsAnimated(selection, "GradientAngle"));
			SetControlAnimationState(userControlBackground.labelImage, IsAnimated(selection, "BackgroundImagePath"));

			SetControlAnimationState(userControlBorder.labelOption1, IsAnimated(selection, "BorderStyleTop", "BorderStyleBottom", "BorderStyleLeft", "BorderStyleRight"));
			SetControlAnimationState(userControlBorder.labelOption2, IsAnimated(selection, "BorderColorBottom", "BorderColorLeft", "BorderColorRight", "BorderColorTop"));
			SetControlAnimationState(userControlBorder.labelOption3, IsAnimated(selection, "BorderWidthBottom", "BorderWidthLeft", "BorderWidthRight", "BorderWidthTop"));
			SetControlAnimationState(userControlBorder.labelOption4, IsAnimated(selection, "PaddingLeft", "PaddingRight", "PaddingTop", "PaddingBottom"));
			SetControlAnimationState(userControlBorder.labelOption5, IsAnimated(selection, "BorderRadiusTopLeft", "BorderRadiusTopRight", "BorderRadiusBottomLeft", "BorderRadiusBottomRight"));

			UpdateAnimationHighlight(selection, labelRotateX, "DrehungX");
			UpdateAnimationHighlight(selection, labelRotateY, "DrehungY");
			UpdateAnimationHighlight(selection, labelRotateZ, "DrehungZ");
			UpdateAnimationHighlight(selection, labelSkewX, "NeigungX");
			UpdateAnimationHighlight(selection, labelSkewY, "NeigungY");
			UpdateAnimationHighlight(selection, labelOpacity, "Opacity");
			UpdateAnimationHighlight(selection, checkBoxVisible, "Visible");

			UpdateAnimationHighlight(selection, labelShadowXOffset, "ShadowXOffset");
			UpdateAnimationHighlight(selection, labelShadowYOffset, "ShadowYOffset");
			UpdateAnimationHighlight(selection, labelShadowBlur, "ShadowBlurRadius");
			UpdateAnimationHighlight(selection, labelShadowColor, "ShadowColor");
			UpdateAnimationHighlight(selection, labelReflectionDepth, "ReflectionDepth");
			UpdateAnimationHighlight(selection, labelReflectionOffset, "ReflectionOffset");

			UpdateAnimationHighlight(selection, comboBox_FontFamily, "FontFamily");
			UpdateAnimationHighlight(selection, udFontSize, "FontSize");
			UpdateAnimationHighlight(selection, labelTextColor, "TextColor");
			UpdateAnimationHighlight(selection, btBold, "Bold");
			UpdateAnimationHighlight(selection, btItalic, "Italic");
			UpdateAnimationHighlight(selection, btUnderline, "Underline");

			// The four alignment buttons share the single animated property TextAlign, so they are
			// highlighted together.
			bool isTextAlignAnimated = IsAnimated(selection, "TextAlign");
			SetControlAnimationState(btTextAlignCenter, isTextAlignAnimated);
			SetControlAnimationState(btTextAlignJustify, isTextAlignAnimated);
			SetControlAnimationState(btTextAlignLeft, isTextAlignAnimated);
			SetControlAnimationState(btTextAlignRight, isTextAlignAnimated);

			UpdateAnimationHighlight(selection, labelLetterSpacing, "LetterSpacing");
			UpdateAnimationHighlight(selection, labelWordSpacing, "WordSpacing");
			UpdateAnimationHighlight(selection, labelLineHeight, "LineHeight");
			UpdateAnimationHighlight(selection, labelInnerHtml, "InnerHtml");

			UpdateAnimationHighlight(selection, labelTextShadowX, "TextShadowXOffset");
			UpdateAnimationHighlight(selection, labelTextShadowY, "TextShadowYOffset");
			UpdateAnimationHighlight(selection, labelTextShadowBlur, "TextShadowBlurRadius");
			UpdateAnimationHighlight(selection, labelTextShadowColor, "TextShadowColor");
		}

		/// <summary>
		/// Applies IsAnimated to one label or control and colors it accordingly.
		/// </summary>
		private void UpdateAnimationHighlight(IEnumerable<ElementView> selection, Control highlightElement, params string[] propNames)
		{
			bool isAnimated = IsAnimated(selection, propNames);
			SetControlAnimationState(highlightElement, isAnimated);
		}

		/// <summary>true if one of the properties of one selected element has a visible keyframe with a value</summary>
		private bool IsAnimated(IEnumerable<ElementView> selection, params string[] propNames)
		{
			// Checks each selected element against each animation of the active storyboard and
			// returns on the first match. A match is an animation that belongs to that element,
			// has one of the given property names, and holds a keyframe with a non-null KeyValue
			// that is not IsHiddenSbStart. An empty selection or an empty name list gives false.
			foreach (ElementView ev in selection)
			{
				foreach (Animation animation in _mainStoryboard.Animations)
				{
					if (animation.Element != ev.Element)
						continue;

					foreach (string propName in propNames)
					{
						if (animation.Property.PropName != propName)
							continue;

						foreach (KeyFrame kf in animation.KeyFrames)
						{
							if (kf.KeyValue != null && !kf.IsHiddenSbStart)
								return true;
						}
					}
				}
			}
			return false;
		}

		#endregion

		#region Refresh Properties

		/// <summary>Loads the values of the selected elements at the current time into the controls</summary>
		private void RefreshProperties()
		{
			// Skipped during this control's own writes; the next time, selection or model change
			// reloads the panel instead.
			if (_isSelectionChanged) return;

			UpdateAnimationHighlights();

			// The previous _isLoading value is restored in the outer finally, so a call made while
			// loading leaves loading switched on.
			bool wasLoading = _isLoading;
			IEnumerable<ElementView> selection = _selectionService.CurrentSelection.OfType<ElementView>();
			int count = selection.Count();

			// When no ElementView is selected, only name, ID, position, size and z-index are
			// cleared; the other controls keep their last values.
			if (count <= 0)
			{
				tbElementName.Text = "";
				tbElementID.Text = "";
				tbElementName.IsEnabled = false;
				tbElementID.IsEnabled = false;
				udLeft.Value = 0;
				udTop.Value = 0;
				udWidth.Value = 0;
				udHeight.Value = 0;
				numZIndex.Value = null;
				return;
			}

			bool isSingle = count == 1;
			try
			{
				// Set for the whole load, so the writers ignore every control assignment below.
				_isLoading = true;

				bool hasBezier = false;
				bool hasSvg = false;
				// Scans all selected views: a Bézier animation on any of them disables position
				// editing, and any ESVG hides the inner HTML group further down.
				foreach (ElementView ev in _selectionService.CurrentSelection)
				{
					if (!hasBezier && AnimationHelper.GetExistingAnimation(_mainStoryboard, ev.Element, "Bézier") != null)
					{
						hasBezier = true;
					}
					if (ev.Element is ESVG)
						hasSvg = true;
				}

				/* Position: not editable while a Bézier path is animated */
				if (!hasBezier)
				{
					double left;
					bool isLeftEqual = GetCommonDouble(out left, "Left");
					// A shared value is truncated to int for the up-down, so 12.7 shows as 12;
					// mixed values show 0 and the control is dimmed.
					udLeft.Value = isLeftEqual ? (int)left : 0;
					SetValueState(udLeft, isLeftEqual);

					double top;
					bool isTopEqual = GetCommonDouble(out top, "Top");
					udTop.Value = isTopEqual ? (int)top : 0;
					SetValueState(udTop, isTopEqual);
				}
				udLeft.IsEnabled = !hasBezier;
				udTop.IsEnabled = !hasBezier;

				/* Size */
				double width;
				bool isWidthEqual = GetCommonDouble(out width, "Width");
				udWidth.Value = isWidthEqual ? (int)width : 0;
				SetValueState(udWidth, isWidthEqual);

				double height;
				bool isHeightEqual = GetCommonDouble(out height, "Height");
				udHeight.Value = isHeightEqual ? (int)height : 0;
				SetValueState(udHeight, isHeightEqual);

				/* ZIndex */
				object zIndex;
				bool isZIndexAnimated;
				bool isZIndexEqual = GetCommonValue(out zIndex, "ZIndex", out isZIndexAnimated);
				// When the selected elements differ in ZIndex, the field is left empty (null).
				numZIndex.Value = isZIndexEqual ? (int?)(int)zIndex : null;
				SetControlAnimationState(labelZIndex, isZIndexAnimated);

				/* Name and ID */
				if (isSingle)
				{
					// With exactly one element selected, its Name and IdExt become editable.
					// Assigning Text here raises TextChanged, which writes nothing because
					// _isLoading is set.
					Element element = ((ElementView)_selectionService.CurrentSelection[0]).Element;
					tbElementName.Text = element.Name;
					tbElementID.Text = element.IdExt;
					tbElementName.IsEnabled = true;
					tbElementID.IsEnabled = true;
				}
				else
				{
					tbElementName.Text = "";
					tbElementID.Text = "";
					tbElementName.IsEnabled = false;
					tbElementID.IsEnabled = false;
				}

				/* Background */
				object fillStyle;
				object backColor;
				object gradientColor1;
				object gradientColor2;
				object imagePath;
				double gradientAngle;
				// Six background properties are read here, and the editor receives the values only
				// if all six agree across the selection.
				bool isFillStyleEqual = GetCommonValue(out fillStyle, "FillStyle");
				bool isBackColorEqual = GetCommonValue(out backColor, "BackgroundColor");
				bool isGradientColor1Equal = GetCommonValue(out gradientColor1, "GradientColor1");
				bool isGradientColor2Equal = GetCommonValue(out gradientColor2, "GradientColor2");
				bool isGradientAngleEqual = GetCommonDouble(out gradientAngle, "GradientAngle");
				bool isImagePathEqual = GetCommonValue(out imagePath, "BackgroundImagePath");

				if (isFillStyleEqual && isBackColorEqual && isGradientColor1Equal && isGradientColor2Equal && isImagePathEqual && isGradientAngleEqual)
				{
					// containsButton is passed inverted as the last argument, so that argument is
					// false whenever any selected element is an EButton.
					bool containsButton = false;
					foreach (ElementView ev in selection)
					{
						if (ev.Element is EButton)
						{
							containsButton = true;
							break;
						}
					}

					userControlBackground.SetValues((FillStyles)fillStyle, backColor, gradientColor1, gradientColor2, (int)gradientAngle,
						imagePath == null ? "" : imagePath.ToString(), !containsButton);
					SetValueState(userControlBackground, true);
				}
				else
				{
					// When any background property differs, the editor is reset with fill style -1
					// and empty values. Both branches leave it at full opacity, so disagreement
					// shows through these reset values rather than through dimming.
					userControlBackground.SetValues((FillStyles)(-1), null, null, null, 0, null, true);
					SetValueState(userControlBackground, true);
				}

				/* Opacity and Visibility */
				double opacity;
				// When opacities differ, the slider keeps its previous position and is only
				// dimmed.
				bool isOpacityEqual = GetCommonDouble(out opacity, "Opacity");
				if (isOpacityEqual)
					tbDeckkaft.Value = opacity;
				SetValueState(tbDeckkaft, isOpacityEqual);

				object visible;
				bool isVisibleEqual = GetCommonValue(out visible, "Visible");
				// Mixed visibility shows the box checked and dimmed.
				checkBoxVisible.IsChecked = isVisibleEqual ? (bool)visible : true;
				SetValueState(checkBoxVisible, isVisibleEqual);

				/* Skew */
				LoadDoubleUpDown("NeigungX", udRotateXY);
				LoadDoubleUpDown("NeigungY", udRotateYY);

				/* Shadow */
				LoadDoubleUpDown("ShadowBlurRadius", udShadowBlur);

				object shadowColor;
				bool isShadowColorEqual = GetCommonValue(out shadowColor, "ShadowColor");
				// Shadow colors are stored as strings and parsed with _colorConverter; mixed
				// values show black.
				colorPickerShadowColor.SelectedColor = isShadowColorEqual ? (Color)_colorConverter.ConvertFrom(shadowColor) : Colors.Black;
				SetValueState(colorPickerShadowColor, isShadowColorEqual);

				LoadDoubleUpDown("ShadowXOffset", udShadowXOffset);
				LoadDoubleUpDown("ShadowYOffset", udShadowYOffset);

				/* Text Shadow */
				LoadDoubleUpDown("TextShadowBlurRadius", udTextShadowBlur);

				object textShadowColor;
				bool isTextShadowColorEqual = GetCommonValue(out textShadowColor, "TextShadowColor");
				colorPickerTextShadowColor.SelectedColor = isTextShadowColorEqual ? (Color)_colorConverter.ConvertFrom(textShadowColor) : Colors.Black;
				SetValueState(colorPickerTextShadowColor, isTextShadowColorEqual);

				LoadDoubleUpDown("TextShadowXOffset", udTextShadowX);
				LoadDoubleUpDown("TextShadowYOffset", udTextShadowY);

				/* Reflection */
				LoadDoubleUpDown("ReflectionOffset", udReflectionOffset);
				LoadDoubleUpDown("ReflectionDepth", udReflectionDepth);

				/* Rotation */
				LoadUpDownValue("DrehungX", udRotateX);
				LoadUpDownValue("DrehungY", udRotateY);
				LoadUpDownValue("DrehungZ", udRotateZ);

				/* Text Style */
				object bold;
				// Mixed bold, italic or underline values show the button unchecked and dimmed.
				bool isBoldEqual = GetCommonValue(out bold, "Bold");
				btBold.IsChecked = isBoldEqual ? (bool)bold : false;
				SetValueState(btBold, isBoldEqual);

				object italic;
				bool isItalicEqual = GetCommonValue(out italic, "Italic");
				btItalic.IsChecked = isItalicEqual ? (bool)italic : false;
				SetValueState(btItalic, isItalicEqual);

				object underline;
				bool isUnderlineEqual = GetCommonValue(out underline, "Underline");
				btUnderline.IsChecked = isUnderlineEqual ? (bool)underline : false;
				SetValueState(btUnderline, isUnderlineEqual);

				object textAlign;
				bool isTextAlignEqual = GetCommonValue(out textAlign, "TextAlign");
				// align is null when the values differ and "" when the shared value is null, so in
				// both cases none of the four buttons is checked; a value other than the four
				// known ones also checks none.
				string align = isTextAlignEqual ? (textAlign == null ? "" : textAlign.ToString()) : null;
				btTextAlignLeft.IsChecked = align == "left";
				btTextAlignRight.IsChecked = align == "right";
				btTextAlignCenter.IsChecked = align == "center";
				btTextAlignJustify.IsChecked = align == "justify";
				SetValueState(btTextAlignLeft, isTextAlignEqual);
				SetValueState(btTextAlignRight, isTextAlignEqual);
				SetValueState(btTextAlignCenter, isTextAlignEqual);
				SetValueState(btTextAlignJustify, isTextAlignEqual);

				object fontFamily;
				bool isFontFamilyEqual = GetCommonValue(out fontFamily, "FontFamily");
				if (isFontFamilyEqual)
				{
					// The shared font name is looked up through GetViewModelForWebFont in the
					// FontCollectionViewModel resource; when the fonts differ, the combo box text
					// is blanked.
					FontCollectionViewModel fonts = (FontCollectionViewModel)this.FindResource("FontCollectionViewModelKey");
					comboBox_FontFamily.SelectedValue = fonts.GetViewModelForWebFont(fontFamily == null ? "" : fontFamily.ToString());
				}
				else
					comboBox_FontFamily.Text = "";
				SetValueState(comboBox_FontFamily, isFontFamilyEqual);

				double fontSize;
				bool isFontSizeEqual = GetCommonDouble(out fontSize, "FontSize");
				// Mixed font sizes show 10.
				udFontSize.Value = isFontSizeEqual ? fontSize : 10;
				SetValueState(udFontSize, isFontSizeEqual);

				/* Inner HTML (not for SVG) */
				if (!hasSvg)
				{
					object innerHtml;
					bool isInnerHtmlEqual = GetCommonValue(out innerHtml, "InnerHtml");
					textBoxInnerHtml.Text = isInnerHtmlEqual && innerHtml != null ? innerHtml.ToString() : "";
					SetValueState(textBoxInnerHtml, isInnerHtmlEqual);
					groupBoxInnerHtml.Visibility = Visibility.Visible;
				}
				else
				{
					textBoxInnerHtml.Text = "";
					groupBoxInnerHtml.Visibility = Visibility.Collapsed;
				}

				object textColor;
				bool isTextColorEqual = GetCommonValue(out textColor, "TextColor");
				// A shared null text color also shows black.
				colorPickerTextColor.SelectedColor = isTextColorEqual && textColor != null ? (Color)_colorConverter.ConvertFrom(textColor) : Colors.Black;
				SetValueState(colorPickerTextColor, isTextColorEqual);

				LoadDoubleUpDown("LetterSpacing", udLetterSpacing);
				LoadDoubleUpDown("WordSpacing", udWordSpacing);
				LoadDoubleUpDown("LineHeight", udLineHeight);

				/* Geometry */
				LoadGeometryValues();

				/* Events */
				if (isSingle)
					groupBoxEvents.DataContext = new EventListViewModel(EventListViewModel.EventTargetTypes.Element, _activeScene, selection.First().Element);
				else
					groupBoxEvents.DataContext = null;

				/* Border */
				try
				{
					// The border view model is flagged as loading while its twenty side values are
					// filled; userControlBorderViewModel_PropertyChanged ignores the resulting
					// notifications because _isLoading is set as well.
					_viewModel.IsLoading = true;
					object border;

					// Each side is set on its own: a value shared by all selected elements is
					// converted for the view model, and a side whose values differ becomes null.
					// For a double value, Convert.ToInt32 rounds half to even, so 2.5 becomes 2
					// and 3.5 becomes 4.
					_viewModel.BorderStyle_Left = GetCommonValue(out border, "BorderStyleLeft") ? _viewModel.GetBorderStyle(border.ToString()) : null;
					_viewModel.BorderStyle_Top = GetCommonValue(out border, "BorderStyleTop") ? _viewModel.GetBorderStyle(border.ToString()) : null;
					_viewModel.BorderStyle_Right = GetCommonValue(out border, "BorderStyleRight") ? _viewModel.GetBorderStyle(border.ToString()) : null;
					_viewModel.BorderStyle_Bottom = GetCommonValue(out border, "BorderStyleBottom") ? _viewModel.GetBorderStyle(border.ToString()) : null;

					_viewModel.Thickness_Left = GetCommonValue(out border, "BorderWidthLeft") ? Convert.ToInt32(border) : (int?)null;
					_viewModel.Thickness_Top = GetCommonValue(out border, "BorderWidthTop") ? Convert.ToInt32(border) : (int?)null;
					_viewModel.Thickness_Right = GetCommonValue(out border, "BorderWidthRight") ? Convert.ToInt32(border) : (int?)null;
					_viewModel.Thickness_Bottom = GetCommonValue(out border, "BorderWidthBottom") ? Convert.ToInt32(border) : (int?)null;

					_viewModel.Color_Left = GetCommonValue(out border, "BorderColorLeft") ? (Color)_colorConverter.ConvertFrom(border) : (Color?)null;
					_viewModel.Color_Top = GetCommonValue(out border, "BorderColorTop") ? (Color)_colorConverter.ConvertFrom(border) : (Color?)null;
					_viewModel.Color_Right = GetCommonValue(out border, "BorderColorRight") ? (Color)_colorConverter.ConvertFrom(border) : (Color?)null;
					_viewModel.Color_Bottom = GetCommonValue(out border, "BorderColorBottom") ? (Color)_colorConverter.ConvertFrom(border) : (Color?)null;

					_viewModel.Padding_Left = GetCommonValue(out border, "PaddingLeft") ? Convert.ToInt32(border) : (int?)null;
					_viewModel.Padding_Top = GetCommonValue(out border, "PaddingTop") ? Convert.ToInt32(border) : (int?)null;
					_viewModel.Padding_Right = GetCommonValue(out border, "PaddingRight") ? Convert.ToInt32(border) : (int?)null;
					_viewModel.Padding_Bottom = GetCommonValue(out border, "PaddingBottom") ? Convert.ToInt32(border) : (int?)null;

					_viewModel.Radius_TopLeft = GetCommonValue(out border, "BorderRadiusTopLeft") ? Convert.ToInt32(border) : (int?)null;
					_viewModel.Radius_TopRight = GetCommonValue(out border, "BorderRadiusTopRight") ? Convert.ToInt32(border) : (int?)null;
					_viewModel.Radius_BottomRight = GetCommonValue(out border, "BorderRadiusBottomRight") ? Convert.ToInt32(border) : (int?)null;
					_viewModel.Radius_BottomLeft = GetCommonValue(out border, "BorderRadiusBottomLeft") ? Convert.ToInt32(border) : (int?)null;
				}
				finally
				{
					_viewModel.IsLoading = false;
				}
			}
			finally
			{
				// Restores the loading flag even when a conversion above throws.
				_isLoading = wasLoading;
			}
		}

		/// <param name="propName"></param>
		/// <param name="upDown"></param>
		private void LoadDoubleUpDown(string propName, DoubleUpDown upDown)
		{
			// Reads a shared value for a DoubleUpDown; when the values differ it shows 0 and is
			// dimmed. The unboxing cast needs the stored value to be a boxed double.
			object value;
			bool isEqual = GetCommonValue(out value, propName);
			upDown.Value = isEqual ? (double)value : 0d;
			SetValueState(upDown, isEqual);
		}

		#endregion

		#region private void LoadGeometryValues

		/// <summary>Loads stroke thickness, fill color and stroke color of the selected geometries</summary>
		private void LoadGeometryValues()
		{
			/* Geometrien */
			double stroke = -1;
			Color? color = null;
			Color? strokeColor = null;
			bool strokeEqual = true;
			bool colorEqual = true;
			bool strokeColorEqual = true;

			// GeometryData is read per element at the current time; a stroke of -1 and null colors
			// mark that no geometry has been seen yet.
			AnimatableProperty ap_geo = AnimatableProperties.Instance.GetPropertyByName("GeometryData");

			// The first geometry sets the reference values and each later one is compared with
			// them; any selected view that is not an EGeometry marks all three values as mixed.
			foreach (ElementView ev in _selectionService.CurrentSelection)
			{
				if (ev.Element is EGeometry)
				{
					GeometryData geodata = _mainStoryboard.GetPropertyValue(_timePointer.CurrentTime, ev.Element, ap_geo) as GeometryData;

					if (stroke == -1)
						stroke = geodata.StrokeThickness;
					else
					{
						if (stroke != geodata.StrokeThickness)
							strokeEqual = false;
					}

					if (color == null)
						color = geodata.FillColor;
					else
					{
						if (color != geodata.FillColor)
							colorEqual = false;
					}

					if (strokeColor == null)
						strokeColor = geodata.StrokeColor;
					else
					{
						if (strokeColor != geodata.StrokeColor)
							strokeColorEqual = false;
					}
				}
				else
				{
					strokeEqual = false;
					colorEqual = false;
					strokeColorEqual = false;
				}
			}

			// Strichstärke
			if (strokeEqual)
				udStrich.Value = int.Parse(stroke.ToString());
			SetValueState(udStrich, strokeEqual);

			// FillColor
			if (colorEqual && color != null)
				colorPicker.SelectedColor = color;
			// Mixed fill or stroke colors leave the pickers at their last color and only dim them.
			SetValueState(colorPicker, colorEqual);

			//StrokeColor
			if (strokeColorEqual && strokeColor != null)
				colorPickerStrokeColor.SelectedColor = strokeColor;
			SetValueState(colorPickerStrokeColor, strokeColorEqual);
		}

		#endregion


		#region private int GetEventTypeSortOrder

		/// <summary>Sort order of an event type</summary>
		/// <param name="eventType"></param>
		/// <returns></returns>
		private int GetEventTypeSortOrder(EventTypes eventType)
		{
			// Orders event types as MouseClick 0, AnimationFinished 1, Media 2, ClockReached 3 and
			// None 4, so None sorts last; any other type shares 0 with MouseClick.
			switch (eventType)
			{
				case EventTypes.MouseClick:
					return 0;

				case EventTypes.AnimationFinished:
					return 1;

				case EventTypes.Media:
					return 2;

				// Sorted to bottom
				case EventTypes.None:
					return 4;

				case EventTypes.ClockReached:
					return 3;

				default:
					{
						return 0;
					}
			}
		}
		#endregion


		#region Getter Helper, Setter Helper

		/// <summary>Compares a model property (read by reflection) of all selected elements; buttons use their parent button</summary>
		/// <param name="commonValue"></param>
		/// <param name="propName"></param>
		/// <returns></returns>
		private bool GetCommonModelValue(out object commonValue, string propName)
		{
			commonValue = null;

			if (_selectionService.CurrentSelection.Count == 0)
				return false;

			bool isEqal = true;
			// Reads the named public property of Element by reflection for each selected view.
			PropertyInfo property = typeof(Element).GetProperty(propName);

			int len = 0;
			foreach (ElementView ev in _selectionService.CurrentSelection)
			{
				// The element is taken from the Id dictionary; an EButton that has a ParentButton
				// is read through that parent instead.
				Element currentElement = _userControl_ElementPropertiesDict[ev.Id];
				EButton button = currentElement as EButton;
				if (button != null && button.ParentButton != null)
					currentElement = button.ParentButton;

				object value = property.GetValue(currentElement, null);
				if (len == 0)
				{
					commonValue = value;
				}
				else
				{
					// Values are compared by their ToString text with null counted as empty; the
					// first value is returned even when later ones differ.
					if ((commonValue == null ? string.Empty : commonValue.ToString()) !=
						(value == null ? string.Empty : value.ToString()))
					{
						isEqal = false;
					}
				}
				len++;
			}
			return isEqal;
		}

		/// <param name="propName"></param>
		/// <param name="comboBox"></param>
		private void LoadComboBoxValue(string propName, System.Windows.Controls.ComboBox comboBox)
		{
			object commonValue;
			bool allElementsWithThisProperty = GetCommonValue(out commonValue, propName);
			// A shared non-null value must be a string to be shown; otherwise the text is cleared,
			// and mixed values also dim the box.
			if (allElementsWithThisProperty && commonValue != null)
				comboBox.Text = (string)commonValue;

			else
				comboBox.Text = "";

			SetValueState(comboBox, allElementsWithThisProperty);
		}

		/// <param name="propName"></param>
		/// <param name="colorPicker"></param>
		private void LoadColorPickerValue(string propName, ColorPicker colorPicker)
		{
			object commonValue;
			bool allElementsWithThisProperty = GetCommonValue(out commonValue, propName);
			// A shared color string is parsed by _colorConverter; mixed or null values show black.
			if (allElementsWithThisProperty && commonValue != null)
				colorPicker.SelectedColor = (Color)_colorConverter.ConvertFrom(commonValue);

			else
				colorPicker.SelectedColor = System.Windows.Media.Colors.Black;

			SetValueState(colorPicker, allElementsWithThisProperty);
		}

		/// <param name="propName"></param>
		/// <param name="upDown"></param>
		private void LoadUpDownValue(string propName, MaskedTextBox upDown)
		{
			// The dimming goes to the enclosing ButtonSpinner if there is one; without it the text
			// box is not dimmed.
			var spinner = WpfHelper.TryFindParent<ButtonSpinner>(upDown);
			double val;
			bool isEqal = GetCommonDouble(out val, propName);
			if (isEqal)
				upDown.Value = (int)val;
			else
				upDown.Value = 0;

			if (spinner != null)
				SetValueState(spinner, isEqal);
		}

		/// <param name="propName"></param>
		/// <param name="upDown"></param>
		private void LoadUpDownValue(string propName, IntegerUpDown upDown)
		{
			// The toolkit's spinner sits inside the up-down's template, not around it; without an
			// enclosing spinner the up-down itself shows the mixed state.
			var spinner = WpfHelper.TryFindParent<ButtonSpinner>(upDown);
			double val;
			bool isEqal = GetCommonDouble(out val, propName);
			if (isEqal)
				upDown.Value = (int)val;
			else
				upDown.Value = 0;

			SetValueState((Control)spinner ?? upDown, isEqal);
		}

		/// <param name="ctrl"></param>
		/// <param name="isEqal"></param>
		private void SetValueState(Control ctrl, bool isEqal)
		{
			SetInputState(ctrl, isEqal, null, false);
		}

		/// <summary>
		/// Shows ctrl with full opacity if enabled is true (all selected elements share the value), otherwise half transparent.
		/// Highlights highlightElement if isAnimated is true.
		/// </summary>
		/// <param name="ctrl"></param>
		/// <param name="enabled"></param>
		/// <param name="highlightElement"></param>
		/// <param name="isAnimated"></param>
		public void SetInputState(Control ctrl, bool enabled,
		  Control highlightElement, bool isAnimated)
		{
			// The control stays enabled either way, so a mixed value can still be overwritten;
			// enabled only decides between opacity 1.0 and 0.5.
			ctrl.IsEnabled = true;
			ctrl.Opacity = enabled ? 1.0 : 0.5;

			SetControlAnimationState(highlightElement, isAnimated);
		}

		/// <param name="highlightElement"></param>
		/// <param name="isAnimated"></param>
		public static void SetControlAnimationState(Control highlightElement, bool isAnimated)
		{
			// A null control is ignored. Setting Foreground locally overrides the style, and
			// ClearValue removes that local value so the normal foreground returns.
			if (highlightElement != null)
			{
				if (isAnimated)
					highlightElement.SetValue(Control.ForegroundProperty, m_BrushAnimationHighlight);
				else
					highlightElement.ClearValue(Control.ForegroundProperty);
			}
		}

		/// <param name="commonValue"></param>
		/// <param name="propName"></param>
		/// <returns></returns>
		private bool GetCommonValue(out object commonValue, string propName)
		{
			bool dummy;
			// Overload for callers that do not need the animated flag.
			return GetCommonValue(out commonValue, propName, out dummy);
		}

		/// <summary>true if all selected elements have the same value of the property at the current time</summary>
		/// <param name="commonValue"></param>
		/// <param name="propName"></param>
		/// <param name="isAnimated"></param>
		/// <returns></returns>
		private bool GetCommonValue(out object commonValue, string propName, out bool isAnimated)
		{
			commonValue = null;
			isAnimated = false;

			// Nothing selected returns false with a null value.
			if (_selectionService.CurrentSelection.Count == 0)
				return false;

			bool isEqal = true;
			// An unknown property name throws instead of returning false.
			AnimatableProperty val = AnimatableProperties.Instance.GetPropertyByName(propName);
			if (val == null)
				throw new Exception("Property not set!");

			int len = 0;
			foreach (ElementView ev in _selectionService.CurrentSelection)
			{
				#region find correct currentElement
				// For a button, the value is read from the state the selection service shows:
				// HoverState when the current state is Hover and the element has a hover state,
				// PressedState likewise for Pressed, and otherwise the element itself.
				var currentElement = _userControl_ElementPropertiesDict[ev.Id];

				if (_selectionService.CurrentState == EButton.ButtonStates.Hover && currentElement.HasButtonStateHover)
					currentElement = ((EButton)currentElement).HoverState;

				else if (_selectionService.CurrentState == EButton.ButtonStates.Pressed && currentElement.HasButtonStatePressed)
					currentElement = ((EButton)currentElement).PressedState;
				#endregion

				// The first element's value is returned, and later values are compared with it as
				// text, with null counted as empty. So null and "" count as equal, as do the int 5
				// and the string "5".
				if (len == 0)
				{
					commonValue = _mainStoryboard.GetPropertyValue(_timePointer.CurrentTime, currentElement, val);
				}
				else
				{
					if ((commonValue == null ? string.Empty : commonValue.ToString()) !=
						((_mainStoryboard.GetPropertyValue(_timePointer.CurrentTime, currentElement, val) == null ? string.Empty :
							(_mainStoryboard.GetPropertyValue(_timePointer.CurrentTime, currentElement, val).ToString()))))
					{
						isEqal = false;
					}
				}
				++len;
			}
			return isEqal;
		}

		/// <summary>
		/// true -> all selected elements have the same value
		/// false -> nothing is selected or the values differ
		/// </summary>
		/// <param name="commonValue">The value of the first selected element</param>
		/// <param name="propName">The property we want to know about, like "Left"</param>
		/// <returns></returns>
		private bool GetCommonDouble(out double commonValue, string propName)
		{
			// Callers receive double.MinValue when nothing is selected.
			commonValue = double.MinValue;

			if (_selectionService.CurrentSelection.Count == 0)
				return false;

			bool isEqal = true;
			AnimatableProperty ap = AnimatableProperties.Instance.GetPropertyByName(propName);

			int len = 0;
			foreach (ElementView ev in _selectionService.CurrentSelection)
			{
				#region find correct currentElement
				var currentElement = _userControl_ElementPropertiesDict[ev.Id];

				if (_selectionService.CurrentState == EButton.ButtonStates.Hover && currentElement.HasButtonStateHover)
					currentElement = ((EButton)currentElement).HoverState;

				else if (_selectionService.CurrentState == EButton.ButtonStates.Pressed && currentElement.HasButtonStatePressed)
					currentElement = ((EButton)currentElement).PressedState;
				#endregion

				double val = 0;

				// Left and Top are taken from GetResolvedPosition, asking only for the needed axis
				// and reading its X or Y. Every other property comes from GetPropertyValue and
				// must unbox to double.
				if (ap.PropName == "Left" ||
					ap.PropName == "Top")
				{
					Point pos = _mainStoryboard.GetResolvedPosition(_timePointer.CurrentTime, currentElement,
						ap.PropName == "Left" ? true : false,
						ap.PropName == "Top" ? true : false);

					val = ap.PropName == "Left" ? pos.X : pos.Y;
				}
				else
				{
					val = (double)_mainStoryboard.GetPropertyValue(_timePointer.CurrentTime, currentElement, ap, true);
				}

				if (len == 0)
				{
					commonValue = val;
				}
				else
				{
					// Doubles are compared exactly, so a value computed as 0.1 + 0.2 and a stored
					// 0.3 count as different.
					if (commonValue != val)
					{
						isEqal = false;
					}
				}
				len++;
			}
			return isEqal;
		}
		#endregion


		#region Control Event Handler

		/// <summary>Writes stroke thickness, fill color and stroke color to all selected geometries</summary>
		private void SetGeometryValue()
		{
			// Writes only when not loading, when attached to a scene, and when something is
			// selected.
			if ((!_isLoading && _hasContainer) && _selectionService.CurrentSelection.Any())
			{
				// The previous _isSelectionChanged value is saved and restored rather than
				// cleared, so a call made while another write is in progress leaves that write's
				// suppression in place.
				bool mem = _isSelectionChanged;
				try
				{
					_isSelectionChanged = true;

					// All element writes below form one MonitoredUndo change set labeled with the
					// ChangeProp resource; EndChangeSetBatch in the finally closes it even when a
					// write throws.
					UndoService.Current[MyUndoRoot.Instance].BeginChangeSetBatch(Properties.Resources.ChangeProp, true);

					foreach (ElementView ev in _selectionService.CurrentSelection)
					{
						Element element = _userControl_ElementPropertiesDict[ev.Id];

						// A geometry is written only when all three controls hold values. The new
						// GeometryData combines the current thickness, fill color and stroke
						// color, so changing one of them rewrites all three on every selected
						// geometry.
						if (element is EGeometry && colorPickerStrokeColor.SelectedColor.HasValue && colorPicker.SelectedColor.HasValue && udStrich.Value.HasValue)
						{
							GeometryData newGeo = new GeometryData();
							newGeo.StrokeThickness = Convert.ToInt32(udStrich.Value);
							newGeo.FillColor = (Color)colorPicker.SelectedColor;
							newGeo.StrokeColor = (Color)colorPickerStrokeColor.SelectedColor;

							// The setter is chosen by the main window's record mode and always
							// receives the current time.
							if (mainWindow.IsInRecordMode)
							{
								AnimationHelper.SetValueInRecordMode(_mainStoryboard, element, "GeometryData", newGeo,
									_timePointer.CurrentTime);
							}
							else
							{
								AnimationHelper.SetValueInNormalMode(_mainStoryboard, element, "GeometryData", newGeo,
									_timePointer.CurrentTime);
							}
						}
					}

					if (ElementPropertiesChanged != null)
						ElementPropertiesChanged(this, new EventArgs());

				}
				finally
				{
					_isSelectionChanged = mem;
					UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();
				}
			}
		}

		/// <summary>Writes a value to the property of all selected elements</summary>
		/// <param name="value"></param>
		/// <param name="propName"></param>
		private void SetPropertyValue(object value, string propName)
		{
			if ((!_isLoading && _hasContainer) && _selectionService.CurrentSelection.Any())
			{
				bool mem = _isSelectionChanged;
				try
				{
					_isSelectionChanged = true;

					UndoService.Current[MyUndoRoot.Instance].BeginChangeSetBatch(Properties.Resources.ChangeProp, true);

					foreach (ElementView ev in _selectionService.CurrentSelection)
					{
						Element element = _userControl_ElementPropertiesDict[ev.Id];

						// Writes go to the state each view shows: a view in Hover or Pressed state
						// writes to the button's HoverState or PressedState, and the cast expects
						// such a view to hold an EButton.
						if (ev.ButtonState == EButton.ButtonStates.Hover)
							element = ((EButton)element).HoverState;
						else if (ev.ButtonState == EButton.ButtonStates.Pressed)
							element = ((EButton)element).PressedState;

						if (mainWindow.IsInRecordMode)
						{
							AnimationHelper.SetValueInRecordMode(_mainStoryboard, element, propName, value, _timePointer.CurrentTime);
						}
						else
						{
							AnimationHelper.SetValueInNormalMode(_mainStoryboard, element, propName, value, _timePointer.CurrentTime);
						}
					}

					if (ElementPropertiesChanged != null)
						ElementPropertiesChanged(this, new EventArgs());
				}
				finally
				{
					_isSelectionChanged = mem;
					UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();
				}
			}
		}

		/// <summary>Selected element views that are not groups</summary>
		/// <returns></returns>
		private IEnumerable<ElementView> EffectiveCurrentSelection
		{
			get
			{
				// Builds a new list on each access, leaving out group views; SetNumericValue reads
				// it twice, once for the guard and once for the loop.
				List<ElementView> result = new List<ElementView>();
				foreach (ElementView ev in _selectionService.CurrentSelection.OfType<ElementView>())
				{
					if (!ev.IsGroup)
						result.Add(ev);
				}
				return result;
			}
		}

		#region upDown / Slider / MaskedTextBox
		/// <summary>
		/// Called by text boxes, sliders and up-downs. Writes the numeric value to the property
		/// of all selected elements that are not groups.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="propName"></param>
		private void SetNumericValue(string value, string propName)
		{
			if ((!_isLoading && _hasContainer) && EffectiveCurrentSelection.Any())
			{
				bool mem = _isSelectionChanged;
				try
				{
					Double val;
					// Text that does not parse as a double in the current culture stops the write:
					// "12" gives 12.0, while "abc" writes nothing.
					if (!double.TryParse(value, out val))
						return;

					_isSelectionChanged = true;

					UndoService.Current[MyUndoRoot.Instance].BeginChangeSetBatch(Properties.Resources.ChangeProp, true);

					foreach (ElementView ev in EffectiveCurrentSelection)
					{
						Element element = _userControl_ElementPropertiesDict[ev.Id];

						if (ev.ButtonState == EButton.ButtonStates.Hover)
							element = ((EButton)element).HoverState;
						else if (ev.ButtonState == EButton.ButtonStates.Pressed)
							element = ((EButton)element).PressedState;

						if (mainWindow.IsInRecordMode)
						{
							AnimationHelper.SetValueInRecordMode(_mainStoryboard, element, propName, val, _timePointer.CurrentTime);
						}
						else
						{
							// Outside record mode, position and size use their own AnimationHelper
							// setter, SetValueInNormalMode_Sonderlocke_XYWH; all other properties
							// use SetValueInNormalMode.
							if (propName == "Left" || propName == "Top" || propName == "Width" || propName == "Height")
								AnimationHelper.SetValueInNormalMode_Sonderlocke_XYWH(_mainStoryboard, element, propName, val, _timePointer.CurrentTime);

							else
								AnimationHelper.SetValueInNormalMode(_mainStoryboard, element, propName, val, _timePointer.CurrentTime);
						}
					}

					if (ElementPropertiesChanged != null)
						ElementPropertiesChanged(this, new EventArgs());
				}
				finally
				{
					_isSelectionChanged = mem;
					UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();
				}
			}
		}
		#endregion

		/// <summary>Writes a color as "#RRGGBB" to the property of all selected elements</summary>
		/// <param name="color"></param>
		/// <param name="propName"></param>
		private void SetColorValue(Color? color, string propName)
		{
			// This writer does not test the selection: with nothing selected, the loop writes
			// nothing, but the undo batch and ElementPropertiesChanged still happen.
			if (_isLoading || !_hasContainer) return;

			bool mem = _isSelectionChanged;
			try
			{
				_isSelectionChanged = true;
				UndoService.Current[MyUndoRoot.Instance].BeginChangeSetBatch(Properties.Resources.ChangeProp, true);
				// Color.ToString gives "#AARRGGBB", and dropping the first three characters
				// removes "#" and the alpha byte, so opaque red "#FFFF0000" is stored as "#FF0000"
				// and any alpha is lost.
				string value = "#" + color.ToString().Substring(3, color.ToString().Length - 3);

				foreach (ElementView ev in _selectionService.CurrentSelection)
				{
					Element element = _userControl_ElementPropertiesDict[ev.Id];

					if (ev.ButtonState == EButton.ButtonStates.Hover)
						element = ((EButton)element).HoverState;
					else if (ev.ButtonState == EButton.ButtonStates.Pressed)
						element = ((EButton)element).PressedState;

					if (mainWindow.IsInRecordMode)
					{
						AnimationHelper.SetValueInRecordMode(_mainStoryboard, element, propName, value, _timePointer.CurrentTime);
					}
					else
					{
						AnimationHelper.SetValueInNormalMode(_mainStoryboard, element, propName, value, _timePointer.CurrentTime);
					}
				}

				if (ElementPropertiesChanged != null)
					ElementPropertiesChanged(this, new EventArgs());
			}
			finally
			{
				_isSelectionChanged = mem;
				UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();
			}
		}


		#region Texts
		private PropertyInfo Assign(object obj, string propName, object val)
		{
			return Assign(obj, propName, val, true);
		}
		/// <summary>
		/// Sets the proprety of a single Element or the proprety of a EButton.
		/// If the element is a EButton then the current state of the EButton will be applied.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="propName"></param>
		/// <param name="val"></param>
		/// <param name="setBtnCurrentState"></param>
		/// <returns></returns>
		private PropertyInfo Assign(object obj, string propName, object val, bool setBtnCurrentState)
		{
			// For a non-button, the property is set by reflection on its runtime type. For an
			// EButton, the value goes to CurrentButton when setBtnCurrentState is true and to the
			// button itself otherwise; the PropertyInfo used is returned.
			if (obj is EButton == false)
			{
				PropertyInfo pi = obj.GetType().GetProperty(propName);
				pi.SetValue(obj, val, null);
				return pi;
			}
			else
			{
				EButton btn = obj as EButton;
				if (setBtnCurrentState)
					btn = btn.CurrentButton;

				PropertyInfo ret = btn.GetType().GetProperty(propName);
				ret.SetValue(btn, val, null);
				return ret;
			}
		}

		private void RefreshScene()
		{
			if (_isSceneRefreshSuspended) return;

			bool mem = _isRefreshing;
			try
			{
				_isRefreshing = true;
			}
			finally
			{
				_isRefreshing = mem;
			}
		}

		/// <summary>
		/// Sets a Property by Name of an element.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="propName"></param>
		/// <param name="val"></param>
		private void SetElementProperty(Element obj, string propName, object val)
		{
			// Writes straight to the given element through SetObjectPropertyByName, with no
			// button-state mapping and no record mode, inside its own undo batch.
			if (_isLoading || !_hasContainer) return;

			bool mem = _isSelectionChanged;
			try
			{
				_isSelectionChanged = true;

				UndoService.Current[MyUndoRoot.Instance].BeginChangeSetBatch(Properties.Resources.ChangeProp, true);
				AnimationHelper.SetObjectPropertyByName(obj, propName, val);

				if (ElementPropertiesChanged != null)
					ElementPropertiesChanged(this, new EventArgs());

			}
			finally
			{
				_isSelectionChanged = mem;
				UndoService.Current[MyUndoRoot.Instance].EndChangeSetBatch();
			}
		}

		/// <summary>Writes the value of the control for propName to the selected elements</summary>
		/// <param name="propName"></param>
		public void SaveChanges(string propName)
		{
			// Dispatches by property name, usually a control's Tag, to the writer that fits the
			// value type: numbers go as text through SetNumericValue, colors through
			// SetColorValue, and everything else through SetPropertyValue. An unknown or empty
			// name writes nothing but still refreshes the highlights.
			if (_isLoading) return;



			if (string.Equals(propName, "Left"))
				SetNumericValue(udLeft.Text, propName);

			else if (string.Equals(propName, "Top"))
				SetNumericValue(udTop.Text, propName);

			else if (string.Equals(propName, "Width"))
			{
				// A minus sign anywhere in the width text first resets it to "0", so "-5" is saved
				// as 0; the geometry values are then written as well for the selected geometries.
				if (udWidth.Text.Contains("-")) udWidth.Text = "0";
				SetNumericValue(udWidth.Text, propName);
				SetGeometryValue();
			}

			else if (string.Equals(propName, "Height"))
			{
				if (udHeight.Text.Contains("-")) udHeight.Text = "0";
				SetNumericValue(udHeight.Text, propName);
				SetGeometryValue();
			}

			else if (string.Equals(propName, "ZIndex"))
			{
				// ZIndex is written as the up-down's nullable value, so an empty field writes
				// null.
				SetPropertyValue(numZIndex.Value, propName);
			}

			else if (string.Equals(propName, "TextColor"))
			{ SetColorValue(colorPickerTextColor.SelectedColor, propName); }

			else if (string.Equals(propName, "FillStyle"))
				SetPropertyValue(userControlBackground.FillStyle, propName);

			else if (propName == "BackgroundImagePath")
				SetPropertyValue(userControlBackground.ImagePath, propName);

			else if (string.Equals(propName, "BackgroundColor"))
				SetColorValue(userControlBackground.BackColor, propName);

			else if (string.Equals(propName, "GradientColor1"))
				SetColorValue(userControlBackground.GradientColor1, propName);

			else if (string.Equals(propName, "GradientColor2"))
				SetColorValue(userControlBackground.GradientColor2, propName);

			else if (string.Equals(propName, "GradientAngle"))
				SetNumericValue("" + userControlBackground.GradientAngle, propName);

			else if (string.Equals(propName, "DrehungX"))
				SetNumericValue("" + udRotateX.Text, propName);

			else if (string.Equals(propName, "DrehungY"))
				SetNumericValue("" + udRotateY.Text, propName);

			else if (string.Equals(propName, "DrehungZ"))
				SetNumericValue("" + udRotateZ.Text, propName);

			else if (string.Equals(propName, "NeigungX"))
				SetNumericValue("" + udRotateXY.Text, propName);

			else if (string.Equals(propName, "NeigungY"))
				SetNumericValue("" + udRotateYY.Text, propName);

			else if (string.Equals(propName, "Opacity"))
				SetNumericValue("" + Math.Round(tbDeckkaft.Value, 2), propName);

			else if (string.Equals(propName, "Visible"))
				SetPropertyValue(checkBoxVisible.IsChecked, propName);

			else if (string.Equals(propName, "Bold"))
				SetPropertyValue(btBold.IsChecked, propName);

			else if (string.Equals(propName, "Italic"))
				SetPropertyValue(btItalic.IsChecked, propName);

			else if (string.Equals(propName, "Underline"))
				SetPropertyValue(btUnderline.IsChecked, propName);

			else if (string.Equals(propName, "TextAlignLeft"))
				SetPropertyValue("left", "TextAlign");

			else if (string.Equals(propName, "TextAlignRight"))
				SetPropertyValue("right", "TextAlign");

			else if (string.Equals(propName, "TextAlignCenter"))
				SetPropertyValue("center", "TextAlign");

			else if (string.Equals(propName, "TextAlignJustify"))
				SetPropertyValue("justify", "TextAlign");



			else if (string.Equals(propName, "FontFamily"))
			{
				// The load-more entry of the font list is never saved; only a real font's Name is
				// written.
				FontViewModel value = comboBox_FontFamily.SelectedValue as FontViewModel;
				if (value != null && value.IsLoadMoreDummy == false)
					SetPropertyValue(value.Name, propName);
			}

			else if (string.Equals(propName, "FontSize"))
				SetNumericValue("" + udFontSize.Text, propName);

			else if (string.Equals(propName, "LetterSpacing"))
				SetNumericValue("" + udLetterSpacing.Value, propName);

			else if (string.Equals(propName, "WordSpacing"))
				SetNumericValue("" + udWordSpacing.Value, propName);

			else if (string.Equals(propName, "LineHeight"))
				SetNumericValue("" + udLineHeight.Value, propName);



			else if (string.Equals(propName, "ShadowBlurRadius"))
				SetNumericValue("" + udShadowBlur.Value, propName);

			else if (string.Equals(propName, "ShadowColor"))
				SetColorValue(colorPickerShadowColor.SelectedColor, propName);

			else if (string.Equals(propName, "ShadowXOffset"))
				SetNumericValue("" + udShadowXOffset.Value, propName);

			else if (string.Equals(propName, "ShadowYOffset"))
				SetNumericValue("" + udShadowYOffset.Value, propName);



			else if (string.Equals(propName, "TextShadowBlurRadius"))
				SetNumericValue("" + udTextShadowBlur.Value, propName);

			else if (string.Equals(propName, "TextShadowColor"))
				SetColorValue(colorPickerTextShadowColor.SelectedColor, propName);

			else if (string.Equals(propName, "TextShadowXOffset"))
				SetNumericValue("" + udTextShadowX.Value, propName);

			else if (string.Equals(propName, "TextShadowYOffset"))
				SetNumericValue("" + udTextShadowY.Value, propName);



			else if (string.Equals(propName, "ReflectionOffset"))
				SetNumericValue("" + udReflectionOffset.Value, propName);

			else if (string.Equals(propName, "ReflectionDepth"))
				SetNumericValue("" + udReflectionDepth.Value, propName);

			else if (string.Equals(propName, "StrokeThickness") | string.Equals(propName, "FillColor") | string.Equals(propName, "StrokeColor"))
			{
				// Any of the three geometry names rewrites all three values through
				// SetGeometryValue.
				SetGeometryValue();
			}

			else if (string.Equals(propName, "InnerHtml"))
				SetPropertyValue(textBoxInnerHtml.Text, "InnerHtml");

			// Runs after every branch, so the labels reflect any keyframes the write may have
			// created.
			UpdateAnimationHighlights();
		}
		#endregion

		#region BreitHoehePositionSchwenken

		private void tbLeft_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private void tbTop_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private void tbWidth_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private void tbheight_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private void tbAngle_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// This handler and most below pass the sender's Tag as the property name; a missing
			// Tag becomes "" and saves nothing.
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private void tb_RotateX_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private void tb_RotateY_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private void tb_RotateZ_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private void SliderDeckkraft_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The opacity slider saves on every value change, and again on mouse up.
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private bool IsTextInEditMode()
		{
			// Edit mode needs exactly one selected item, which must be an ElementView whose
			// IsInEditMode is set; without a selection service the result is false.
			return (_selectionService != null && _selectionService.CurrentSelection.Count == 1 &&
									 ((ElementView)_selectionService.CurrentSelection[0]).IsInEditMode);
		}

		private async void btBold_Click(object sender, RoutedEventArgs e)
		{
			if (IsTextInEditMode())
			{
				// In edit mode, the command acts on the browser's text selection and the button is
				// then re-read from queryCommandState; the model is not written.
				await _browser.ExecuteJS("document.execCommand(\"Bold\", false, true);", null);
				btBold.IsChecked = await _browser.DoExecuteJSAsBool("document.queryCommandState(\"bold\");", null);

			}
			else
			{
				SaveChanges(((Control)sender).Tag?.ToString() ?? "");
			}
		}

		private async void btItalic_Click(object sender, RoutedEventArgs e)
		{
			if (IsTextInEditMode())
			{
				await _browser.ExecuteJS("document.execCommand(\"Italic\", false, true);", null);
				btItalic.IsChecked = await _browser.DoExecuteJSAsBool("document.queryCommandState(\"italic\");", null);

			}
			else
			{
				SaveChanges(((Control)sender).Tag?.ToString() ?? "");
			}
		}

		private async void btUnderline_Click(object sender, RoutedEventArgs e)
		{
			if (IsTextInEditMode())
			{
				await _browser.ExecuteJS("document.execCommand(\"Underline\", false, true);", null);
				btUnderline.IsChecked = await _browser.DoExecuteJSAsBool("document.queryCommandState(\"underline\");", null);

			}
			else
			{
				SaveChanges(((Control)sender).Tag?.ToString() ?? "");
			}
		}

		private async void comboBox_FontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Choosing the load-more entry opens WebFontLoaderWindow without waiting for it and
			// reselects the last real font. That reselection raises this handler again with the
			// real font, which is then saved or applied. With no earlier real font the entry stays
			// selected, and SaveChanges ignores it.
			if (e.AddedItems != null && e.AddedItems.Count > 0 && ((FontViewModel)e.AddedItems[0]).IsLoadMoreDummy)
			{
				var window = new WebFontLoaderWindow();
				// The fonts chosen there (OK) are offered from then on, before the load-more entry.
				FontCollectionViewModel fonts = (FontCollectionViewModel)this.FindResource("FontCollectionViewModelKey");
				window.Closed += (s, a) => A5Model.Model.GoogleWebFontApi.WebFontManager.Instance.AllFonts.ForEach(f => fonts.GetViewModelForWebFont(f.Name));
				window.Show();
				if (_lastFontSelection != null)
					comboBox_FontFamily.SelectedItem = _lastFontSelection;
				return;
			}
			else if (e.AddedItems != null && e.AddedItems.Count > 0 && !((FontViewModel)e.AddedItems[0]).IsLoadMoreDummy)
				_lastFontSelection = (FontViewModel)e.AddedItems[0];

			if (IsTextInEditMode())
			{
				FontViewModel selectedFont = comboBox_FontFamily.SelectedItem as FontViewModel;
				// In edit mode the font is applied with execCommand fontname; when nothing is
				// selected in the combo box, the name passed is empty.
				await _browser.ExecuteJS("document.execCommand(\"fontname\", false, \"" + (selectedFont != null ? selectedFont.Name : "") + "\");", null);
			}
			else
			{
				SaveChanges(((Control)sender).Tag?.ToString() ?? "");
			}
		}

		private void tbFontSize_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private void tbFontSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private void tb_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private async void btTAxxx_Click(object sender, RoutedEventArgs e)
		{
			if (IsTextInEditMode())
			{
				string align = "";
				// The Tag is mapped to the browser commands justifyleft, justifyright,
				// justifycenter and justifyfull; an unknown Tag leaves align empty.
				switch (((ToggleButton)sender).Tag.ToString())
				{
					case "TextAlignLeft":
						align = "justifyleft";
						break;
					case "TextAlignRight":
						align = "justifyright";
						break;
					case "TextAlignCenter":
						align = "justifycenter";
						break;
					case "TextAlignJustify":
						align = "justifyfull";
						break;
				}

				await _browser.ExecuteJS("document.execCommand(\"" + align + "\", false, true);", null);
			}
			else
			{
				SaveChanges(((Control)sender).Tag?.ToString() ?? "");
			}

			// In both modes the four buttons then behave as a radio group: all are unchecked and
			// the clicked one is checked.
			btTextAlignLeft.IsChecked = false;
			btTextAlignRight.IsChecked = false;
			btTextAlignCenter.IsChecked = false;
			btTextAlignJustify.IsChecked = false;
			((ToggleButton)sender).IsChecked = true;
		}

		private void comboBox_BorderStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private void MaskedTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		private void FillStyleElement_SettingsChanged(object sender, StringEventArgs e)
		{
			SaveChanges(e.StringInfo);
		}

		private void FillStyleElement_ImageSet(object sender, EventArgs e)
		{
			// The image is registered as a project resource before its path is saved on the
			// selected elements; the name the project gives it is the one saved.
			userControlBackground.ImagePath = _project.AddResource(ProjectResource.Resourcetypes.Image, userControlBackground.ImageSourcePath);
			SaveChanges("BackgroundImagePath");
		}

		private void FillStyleElement_ImageResetting(object sender, StringEventArgs e)
		{
			// Collects the image resources to drop: each selected element's default
			// BackgroundImagePath and, where an animation has a keyframe that GetExistingKeyFrame
			// finds for the current time, that keyframe's value. The HashSet keeps each name once.
			HashSet<Object> resourcesToRemove = new HashSet<object>();
			foreach (ElementView ev in _selectionService.CurrentSelection)
			{
				Element element = _userControl_ElementPropertiesDict[ev.Id];
				string defaultValue = (string)element.GetDefaultValueByProperty(
				  AnimatableProperties.Instance.GetPropertyByName("BackgroundImagePath")
				  );

				if (!string.IsNullOrEmpty(defaultValue))
				{
					if (!resourcesToRemove.Contains(defaultValue))
						resourcesToRemove.Add(defaultValue);
				}


				Animation a = AnimationHelper.GetExistingAnimation(_mainStoryboard, element, "BackgroundImagePath");

				if (a != null)
				{
					KeyFrame k = AnimationHelper.GetExistingKeyFrame(a, _timePointer.CurrentTime);
					if (k != null)
					{
						if (k.KeyValue != null && !resourcesToRemove.Contains(k.KeyValue))
							resourcesToRemove.Add(k.KeyValue);
					}
				}
			}

			// The paths are cleared on all selected elements before the collected resources are
			// removed from the project.
			SetPropertyValue(null, "BackgroundImagePath");

			foreach (object value in resourcesToRemove)
			{
				_project.RemoveResource(ProjectResource.Resourcetypes.Image, value.ToString());
			}
		}

		/// <summary>
		/// Check whether a scene contains a bookmark (storyboard)
		/// </summary>
		/// <param name="scene"></param>
		/// <param name="bookmarkName"></param>
		/// <returns></returns>
		private bool HasBookmark(Scene scene, string bookmarkName)
		{
			// Compares each storyboard's Name with bookmarkName by ordinal string equality and
			// returns true on the first match.
			foreach (Storyboard sb in scene.Storyboards)
			{
				if (sb.Name == bookmarkName)
					return true;
			}
			return false;
		}

		private void CheckBoxSichtbar_Click(object sender, RoutedEventArgs e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private async void colorPickerTextColor_PickerClosed(object sender, EventArgs e)
		{
			if (IsTextInEditMode())
			{
				// Same conversion as SetColorValue: "#FFFF0000" becomes "#FF0000" before
				// execCommand forecolor applies it to the browser's text selection.
				string value = colorPickerTextColor.SelectedColor.ToString();
				value = "#" + value.Substring(3);

				await _browser.ExecuteJS("document.execCommand(\"forecolor\", false, \"" + value + "\");", null);
			}
			else
			{
				SaveChanges(((Control)sender).Tag?.ToString() ?? "");
			}
		}

		private void colorPicker_PickerClosed(object sender, EventArgs e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private void tbStrich_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private void numZIndex_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Uses a fixed property name instead of the Tag.
			SaveChanges("ZIndex");
		}

		private void SliderDeckkraft_MouseUp(object sender, MouseButtonEventArgs e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		#region UpDown ValueHandle
		private void upLeft_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// The position up-downs call SetNumericValue directly with their text, bypassing
			// SaveChanges, and refresh the highlights themselves.
			SetNumericValue("" + udLeft.Text, ((Control)sender).Tag?.ToString() ?? "");
			UpdateAnimationHighlights();
		}

		private void udTop_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SetNumericValue("" + udTop.Text, ((Control)sender).Tag?.ToString() ?? "");
			UpdateAnimationHighlights();
		}

		private void udWidth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Width and height go through SaveChanges, so its minus check and geometry rewrite
			// apply.
			SaveChanges("Width");
		}

		private void udHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SaveChanges("Height");
		}

		private void udRotateX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// The rotation up-downs write under fixed property names rather than their Tag.
			SetNumericValue("" + udRotateX.Text, "DrehungX");
			UpdateAnimationHighlights();
		}

		private void udRotateY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SetNumericValue("" + udRotateY.Text, "DrehungY");
			UpdateAnimationHighlights();
		}

		private void udRotateZ_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SetNumericValue("" + udRotateZ.Text, "DrehungZ");
			UpdateAnimationHighlights();
		}

		private void ud_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private void udFontSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private void udStrich_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}
		#endregion

		private void tbElementName_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Name and IdExt are written only when a single ElementView is selected, and each
			// keystroke saves through SetElementProperty.
			if (_selectionService.CurrentSelection.OfType<ElementView>().Count() == 1)
				SetElementProperty(_selectionService.CurrentSelection.OfType<ElementView>().First().Element, "Name", tbElementName.Text);
		}

		private void tbElementID_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_selectionService.CurrentSelection.OfType<ElementView>().Count() == 1)
				SetElementProperty(_selectionService.CurrentSelection.OfType<ElementView>().First().Element, "IdExt", tbElementID.Text);
		}

		private void tbElementName_LostFocus(object sender, RoutedEventArgs e)
		{
			// An empty name marks LostFocus as handled, so later handlers that do not ask for
			// handled events do not run.
			if (tbElementName.Text == "") e.Handled = true;
		}

		private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
		{
			// The fill and stroke pickers save on every color change, and again when the picker
			// closes.
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		private async void colorPickerTextColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
		{
			if (IsTextInEditMode())
			{
				string value = colorPickerTextColor.SelectedColor.ToString();
				value = "#" + value.Substring(3);

				await _browser.ExecuteJS("document.execCommand(\"forecolor\", false, \"" + value + "\");", null);
			}
			else
			{
				SaveChanges(((Control)sender).Tag?.ToString() ?? "");
			}
		}

		private void textBoxInnerHtml_TextChanged_1(object sender, TextChangedEventArgs e)
		{
			// Each text change saves whatever property the box's Tag names.
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}
		#endregion
		#endregion //Save

		#region UpDown_PreviewKeyDown
		/// <summary>
		/// Suppresses the minus key for width and height; Enter moves the focus to the browser.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpDown_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Only width and height swallow the minus keys, matching SaveChanges, which resets
			// negative text to 0.
			if (sender == udWidth || sender == udHeight)
			{
				if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
				{
					e.Handled = true;
				}
			}

			// Enter hands focus to the browser, so the up-down loses keyboard focus and any
			// lost-focus save wired to it runs.
			if (e.Key == Key.Return || e.Key == Key.Enter)
				_browser.Focus();
		}
		#endregion

		private void textBoxInnerHtml_TextChanged(object sender, EventArgs e)
		{
			SaveChanges(((Control)sender).Tag?.ToString() ?? "");
		}

		#region Element Actions

		private void buttonElementEventAdd_Click_1(object sender, RoutedEventArgs e)
		{
			// The add button takes the list view model from its own DataContext and does nothing
			// until a NewTriggerType is chosen.
			EventListViewModel vm = ((Control)sender).DataContext as EventListViewModel;
			if (vm == null || vm.NewTriggerType == null) return;

			vm.AddEvent(vm.NewTriggerType.Type);
		}

		private void buttonElementEventDel_Click_1(object sender, RoutedEventArgs e)
		{
			// Delete takes the list from groupBoxEvents and the event to remove from the clicked
			// button's DataContext; if either is missing, nothing happens.
			EventListViewModel vm = groupBoxEvents.DataContext as EventListViewModel;
			EventViewModel val = ((Control)sender).DataContext as EventViewModel;
			if (vm == null || val == null) return;

			vm.RemoveEvent(val);
		}
		#endregion
	}
}
