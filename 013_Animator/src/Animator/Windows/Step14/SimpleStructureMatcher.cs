namespace Animator.Windows.Step14
{
	using System;
	using ActiproSoftware.Text;
	using ActiproSoftware.Text.Analysis;
	using ActiproSoftware.Text.Analysis.Implementation;
	using ActiproSoftware.Text.Lexing;

	public class SimpleStructureMatcher : StructureMatcher
	{
		/// <summary>
		/// Square braces are switched off, so base matching only pairs the parenthesis and
		/// curly-brace ids set here.
		/// </summary>
		public SimpleStructureMatcher()
		{
			this.CanMatchSquareBraces = false;
			this.CloseCurlyBraceTokenId = 5;
			this.CloseParenthesisTokenId = 3;
			this.OpenCurlyBraceTokenId = 4;
			this.OpenParenthesisTokenId = 2;
		}

		public override IStructureMatchResultSet Match(TextSnapshotOffset snapshotOffset, IStructureMatchOptions options)
		{
			if (snapshotOffset.IsDeleted) throw new ArgumentNullException("snapshotOffset");

			ITextSnapshotReader reader = snapshotOffset.Snapshot.GetReader(snapshotOffset.Offset);
			reader.Options.DefaultTokenLoadBufferLength = 250;
			reader.Options.InitialTokenLoadBufferLength = 4;

			IToken token = reader.Token;
			if (token != null)
			{
				if ((token.Id != 23) && reader.IsAtTokenStart) token = reader.ReadTokenReverse();
				if ((token != null) && (token.Id == 23))
				{
					// Example: for a token spanning offsets 10 to 20, offsets 10–12 are forward
					// and 18–20 are reverse. Offset 15 is neither, so it goes to the base matcher.
					bool isForward = snapshotOffset.Offset <= (token.StartOffset + 2);
					bool isReverse = snapshotOffset.Offset >= (token.EndOffset - 2);

					if (isForward || isReverse)
					{
						string tokenText = reader.TokenText;
						if ((token.Length >= 4) && tokenText.EndsWith("*/", StringComparison.Ordinal))
						{
							StructureMatchResultCollection commentMatchResultCollection = new StructureMatchResultCollection()
							{
								new StructureMatchResult(new TextSnapshotRange(reader.Snapshot, token.StartOffset, token.StartOffset + 2))
								{
									// The pair at the caret's end is marked as the source. In a
									// four-character token both flags can be true, and then the
									// opening pair is the source. Navigation goes to the token's
									// start or end.
									IsSource = isForward,
									NavigationSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, token.StartOffset)
								},
								new StructureMatchResult(new TextSnapshotRange(reader.Snapshot, token.EndOffset - 2, token.EndOffset))
								{
									IsSource = !isForward,
									NavigationSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, token.EndOffset)
								}
							};
							return new StructureMatchResultSet(commentMatchResultCollection);
						}
					}
				}
			}
			return base.Match(snapshotOffset, options);
		}
	}



}
