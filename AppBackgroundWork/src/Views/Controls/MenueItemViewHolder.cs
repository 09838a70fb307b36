/*
 * Holds a list cell's root view for reuse by the RecyclerView and exposes it as a RelativeLayout
 * through Container.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
namespace App.Background.Work.Views.Controls
{
	public class MenueItemViewHolder : RecyclerView.ViewHolder
	{
        public MenueItemViewHolder(View itemView): base(itemView)
        {
            // Throws if the cell's root is not a RelativeLayout.
            this.Container = (RelativeLayout)itemView;
        }
        public MenueItemViewHolder(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer): base(javaReference,transfer)
        {

        }

        public RelativeLayout Container { get; set; }
    }
}
