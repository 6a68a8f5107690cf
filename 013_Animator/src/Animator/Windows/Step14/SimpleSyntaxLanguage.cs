/*
 * Extends the Step10 language by registering the delimiter-aware structure matcher and a per-view
 * DelimiterHighlightTagger provider.
 */
namespace Animator.Windows.Step14
{
	using ActiproSoftware.Text;
	using ActiproSoftware.Text.Analysis;
	using ActiproSoftware.Text.Tagging.Implementation;

	public class SimpleSyntaxLanguage : Step10.SimpleSyntaxLanguage
	{
		public SimpleSyntaxLanguage()
		{
			this.RegisterStructureMatcher(new SimpleStructureMatcher());
			this.RegisterService(new TextViewTaggerProvider<DelimiterHighlightTagger>(typeof(DelimiterHighlightTagger)));
		}

	}
}
