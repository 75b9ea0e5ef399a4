/*
 * A Grid that flips its WasClicked flag on each double-click and keeps the flag in a nullable bool
 * dependency property, so bindings and styles can react to it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelveDex
{
	public class SensibleGrid : Grid
	{
		public SensibleGrid()
		{
			this.MouseDown += new MouseButtonEventHandler( SensibleGrid_MouseDown );
		}

		void SensibleGrid_MouseDown( object sender, MouseButtonEventArgs e )
		{
			if ( e.ClickCount == 2 )
			{
				WasClicked = !WasClicked;

			}
		}

		public bool WasClicked
		{
			// The property is registered as bool?, so an unset value reads as null and is returned
			// here as false.
			get { return ( ( bool? ) this.GetValue( WasClickedProperty ) ).GetValueOrDefault( ); }
			set { this.SetValue( WasClickedProperty, value ); }
		}


		// Using a DependencyProperty as the backing store for WasClicked.  This enables animation, styling, binding, etc...
		public static DependencyProperty WasClickedProperty =
			DependencyProperty.RegisterAttached( "WasClicked", typeof( bool? ), typeof( SensibleGrid ) );
	}
}
