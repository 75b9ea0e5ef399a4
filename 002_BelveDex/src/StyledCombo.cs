/*
 * An always-editable ComboBox that paints a red 100 by 100 square at its top-left corner while its
 * inner text box has keyboard focus.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelveDex
{
	public class StyledCombo : ComboBox
	{

		public StyledCombo()
		{
			IsEditable = true;

			TextBox box = Helper.FindVisualChildren<TextBox>( this ).FirstOrDefault( );



			
		}

		protected override void OnRender( DrawingContext drawingContext )
		{
			base.OnRender( drawingContext );

			TextBox box = Helper.FindVisualChildren<TextBox>( this ).FirstOrDefault( );

			if ( box.IsKeyboardFocused )
			{
				drawingContext.DrawRectangle( Brushes.Red, null, new System.Windows.Rect( 0, 0, 100, 100 ) );
			}
		}

		protected override void OnIsKeyboardFocusWithinChanged( DependencyPropertyChangedEventArgs e )
		{
			base.OnIsKeyboardFocusWithinChanged( e );
			// Makes OnRender run again, so the square appears or disappears as focus moves in or
			// out.
			InvalidateVisual( );
		}
	}
}
