/*
 * Deletes the current scene: the command handler groups whatever CheckAction does into one undo
 * step, while DeleteCurrentScene first switches to a neighbouring scene, then removes the old one
 * and renumbers pages.
 */
using Animator.Model;
using MonitoredUndo;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

#nullable disable
namespace Animator;

/// <summary>
/// Interaktionslogik für MainWindow.xaml
/// </summary>
public partial class MainWindow : Window, INotifyPropertyChanged
{
  private async void DeleteSceneCommand_Executed(object sender, ExecutedRoutedEventArgs e)
  {
    using (new UndoBatch(MyUndoRoot.Instance, Properties.Resources.Szenelöschen, true))
    {
      await this.CheckAction();
    }
  }

  private async Task<bool> DeleteCurrentScene()
  {
    Scene nextScene = null;
    Scene sceneToDelete = this.currentScene;
    int index = this.currentProject.Scenes.IndexOf(this.currentScene);
    // A last scene hands over to its predecessor; any other scene to its successor.
    if (index == this.currentProject.Scenes.Count - 1)
      nextScene = this.currentProject.Scenes[index - 1];
    else
      nextScene = this.currentProject.Scenes[index + 1];
    // Switching first keeps the current scene pointing at a scene still in the list.
    await this.SwitchScenes(nextScene);
    this.currentProject.Scenes.Remove(sceneToDelete);
    // Renumbering keeps pages consecutive from 1, e.g. deleting page 2 of 3 turns page 3 into 2.
    int pageNo = 1;
    foreach (Scene scene in this.currentProject.Scenes)
      scene.PageNo = pageNo++;
    return true;
  }
}
