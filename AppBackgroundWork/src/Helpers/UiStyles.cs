/*
 * Provides app-wide window measurements and color state lists from a single instance bound to the
 * context passed to Initialize. Instance is null until Initialize runs, and later calls keep the
 * first context. The window size getters read the current window bounds on Android 11 and later
 * and the default display's metrics before that; the older path casts the stored context to
 * Activity. Most color builders create a fresh theme from the passed context but read color
 * resources through the stored one, then pair each color with a state spec by index. Android uses
 * the first spec that matches a view's state.
 */
using Android.App;
using Android.OS;
using Android.Util;
using Android.Widget;
using Android.Content;
using Android.Views;
using Color = Android.Graphics.Color;
using Android.Content.Res;

namespace App.Background.Work.Helpers
{
    public class UiStyles
    {
        /// <summary>
        /// Held for the life of the process once set. It must be an Activity for the pre-Android 11
        /// window-size paths, which cast it directly.
        /// </summary>
        private Context _context;
        static UiStyles _inst;


        /// <summary>
        /// Private, so Initialize is the only way to create the instance.
        /// </summary>
        UiStyles(Context context)
        {
            _context = context;
        }

        public static void Initialize(Context context)
        {
            // Only the first call creates the instance; a later call with another context has no
            // effect, and the first context stays referenced.
            if (_inst == null)
            {
                _inst = new UiStyles(context);
            }
        }

        /// <summary>
        /// Null until Initialize has run; IconHelper's scale factors dereference it without
        /// checking.
        /// </summary>
        public static UiStyles Instance
        {
            get { return _inst; }
        }

        public int GetWindowHeight
        {
            get
            {
                // On Android 11 (API 30) and later, the height comes from the current window
                // bounds in pixels, which cover the whole window area.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    IWindowManager windowManager = _context.GetSystemService(Context.WindowService) as IWindowManager;
                    // If the service lookup gives no IWindowManager, the context's own
                    // WindowManager is used; a non-Activity context makes the as-cast null here,
                    // and the next line throws.
                    if (windowManager == null)
                        windowManager = (_context as Activity).WindowManager;
                    return windowManager.CurrentWindowMetrics.Bounds.Height();
                }
                else
                {
                    // Before Android 11, the default display's metrics are filled into a new
                    // DisplayMetrics; the direct cast throws InvalidCastException if the stored
                    // context is not an Activity.
                    var displayMetrics = new DisplayMetrics();
                    ((Activity) _context).WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
                    return displayMetrics.HeightPixels;
                }
            }
        }

        public int GetWindowWidth
        {
            get
            {
                // Uses the same two paths as GetWindowHeight but reads the width; IconHelper
                // compares this value with 800 pixels to pick icon scale factors.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    IWindowManager windowManager = _context.GetSystemService(Context.WindowService) as IWindowManager;
                    if (windowManager == null)
                        windowManager = (_context as Activity).WindowManager;
                    return windowManager.CurrentWindowMetrics.Bounds.Width();
                }
                else
                {
                    var displayMetrics = new DisplayMetrics();
                    ((Activity) _context).WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
                    return displayMetrics.WidthPixels;
                }
            }
        }

        public static int GetWindowWidthFromContext(Context ctx)
        {
            // Works on any context passed in and does not need Initialize, but ctx has the same
            // Activity requirements as the stored context in the instance getters.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                IWindowManager windowManager = ctx.GetSystemService(Context.WindowService) as IWindowManager;
                if (windowManager == null)
                    windowManager = (ctx as Activity).WindowManager;
                return windowManager.CurrentWindowMetrics.Bounds.Width();
            }
            else
            {
                var displayMetrics = new DisplayMetrics();
                ((Activity) ctx).WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
                return displayMetrics.WidthPixels;
            }
        }

        /// <summary>
        /// The device's density, from the display metrics of the stored context.
        /// </summary>
        public float Density
        {
            get
            {
                // Density is the ratio of pixels to dp, for example 2.0 on an xhdpi screen, where
                // 24 dp becomes 48 px.
                var dm = _context.Resources.DisplayMetrics;
                return dm.Density;
            }
        }

        /// <summary>
        /// Fixed values instead of resource lookups: 10 sp for detail text and 15 sp for attention
        /// text.
        /// </summary>
        public int GetDetailsTextSizeSP => 10;

        public int GetAttentionTextSizeSP => 15;

        public double DefaultAlpha => 0.7;

        /// <summary>
        /// Static, so the color comes from the passed context rather than the stored one. Every
        /// entry holds the same graphite color, and because the specs include both focused and not
        /// focused, every view state matches some entry and the tint never changes with state.
        /// </summary>
        public static ColorStateList ImageGraphiteTint(Context context)
        {
            // NewTheme creates a theme that starts out empty, not the activity's current theme.
            var theme = context.Resources.NewTheme();
                
            // The eight colors pair with the eight state specs below by index, so both arrays must
            // keep the same length and order.
            int[] colors =new int [] {
                (int) context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) context.Resources.GetColor(Resource.Color.graphiteTextColor, theme)
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                new int[][] {
                    new int[]{Android.Resource.Attribute.StateWindowFocused},
                    new int[]{Android.Resource.Attribute.StateEnabled},
                    new int[]{Android.Resource.Attribute.StateFocused},
                    new int[]{Android.Resource.Attribute.StateActivated},
                    new int[]{Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateFocused},
                    new int[]{-Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateWindowFocused}
                },
                colors 
      
            );  
        }

        /// <summary>
        /// Same eight-state layout as ImageGraphiteTint, using the title color; the theme comes
        /// from the passed context, while the colors are read through the stored context's
        /// resources.
        /// </summary>
        public ColorStateList ImageWhityTint(Context context)
        {
            var theme = context.Resources.NewTheme();
                
            int[] colors =new int [] {
                (int) _context.Resources.GetColor(Resource.Color.titleTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.titleTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.titleTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.titleTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.titleTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.titleTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.titleTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.titleTextColor, theme)
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                new int[][] {
                    new int[]{Android.Resource.Attribute.StateWindowFocused},
                    new int[]{Android.Resource.Attribute.StateEnabled},
                    new int[]{Android.Resource.Attribute.StateFocused},
                    new int[]{Android.Resource.Attribute.StateActivated},
                    new int[]{Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateFocused},
                    new int[]{-Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateWindowFocused}
                },
                colors 
      
            );  
        }

        /// <summary>
        /// Accent color in every state, so a pressed or disabled button looks the same as an idle
        /// one; to vary one state, change the color at the same index as its spec.
        /// </summary>
        public ColorStateList GetPrimaryButtonColors(Context context)
        {
            var theme = context.Resources.NewTheme();
                
            int[] colors =new int [] {
                (int) _context.Resources.GetColor(Resource.Color.colorAccent, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorAccent, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorAccent, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorAccent, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorAccent, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorAccent, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorAccent, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorAccent, theme)
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                new int[][] {
                    new int[]{Android.Resource.Attribute.StateWindowFocused},
                    new int[]{Android.Resource.Attribute.StateEnabled},
                    new int[]{Android.Resource.Attribute.StateFocused},
                    new int[]{Android.Resource.Attribute.StateActivated},
                    new int[]{Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateFocused},
                    new int[]{-Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateWindowFocused}
                },
                colors 
      
            );  
        }
        /// <summary>
        /// Same eight-state layout, using the secondary color.
        /// </summary>
        public ColorStateList GetSecondaryButtonColors(Context context)
        {
            var theme = context.Resources.NewTheme();
                
            int[] colors =new int [] {
                (int) _context.Resources.GetColor(Resource.Color.secondary, theme),
                (int) _context.Resources.GetColor(Resource.Color.secondary, theme),
                (int) _context.Resources.GetColor(Resource.Color.secondary, theme),
                (int) _context.Resources.GetColor(Resource.Color.secondary, theme),
                (int) _context.Resources.GetColor(Resource.Color.secondary, theme),
                (int) _context.Resources.GetColor(Resource.Color.secondary, theme),
                (int) _context.Resources.GetColor(Resource.Color.secondary, theme),
                (int) _context.Resources.GetColor(Resource.Color.secondary, theme)
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                new int[][] {
                    new int[]{Android.Resource.Attribute.StateWindowFocused},
                    new int[]{Android.Resource.Attribute.StateEnabled},
                    new int[]{Android.Resource.Attribute.StateFocused},
                    new int[]{Android.Resource.Attribute.StateActivated},
                    new int[]{Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateFocused},
                    new int[]{-Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateWindowFocused}
                },
                colors 
            );
        }

        /// <summary>
        /// Builds the same eight-state list from a color value the caller already has, with no
        /// resource lookup; (int) color packs its ARGB into one int.
        /// </summary>
        public ColorStateList GetColorStateList(global::Android.Graphics.Color color, Context context)
        {
                
            int[] colors =new int [] {
                (int) color,
                (int) color,
                (int) color,
                (int) color,
                (int) color,
                (int) color,
                (int) color,
                (int) color
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                new int[][] {
                    new int[]{Android.Resource.Attribute.StateWindowFocused},
                    new int[]{Android.Resource.Attribute.StateEnabled},
                    new int[]{Android.Resource.Attribute.StateFocused},
                    new int[]{Android.Resource.Attribute.StateActivated},
                    new int[]{Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateFocused},
                    new int[]{-Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateWindowFocused}
                },
                colors 
            );
        }

        /// <summary>
        /// Same graphite color as ImageGraphiteTint, but an instance method that reads the color
        /// through the stored context.
        /// </summary>
        public ColorStateList GetDarkButtonColors(Context context)
        {
            var theme = context.Resources.NewTheme();
                
            int[] colors =new int [] {
                (int) _context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.graphiteTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.graphiteTextColor, theme)
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                new int[][] {
                    new int[]{Android.Resource.Attribute.StateWindowFocused},
                    new int[]{Android.Resource.Attribute.StateEnabled},
                    new int[]{Android.Resource.Attribute.StateFocused},
                    new int[]{Android.Resource.Attribute.StateActivated},
                    new int[]{Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateFocused},
                    new int[]{-Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateWindowFocused}
                },
                colors 
            );  
        }
        /// <summary>
        /// Two entries: secondary while selected and transparent otherwise. The negated spec
        /// matches every unselected view, so the pair covers all states.
        /// </summary>
        public ColorStateList GetSelectedBackgrounds(Context context)
        {
            var theme = context.Resources.NewTheme();
                
            int[] colors =new int [] {
                (int) _context.Resources.GetColor(Resource.Color.secondary, theme),
                (int)Color.Transparent};
                // Return the color state list that will change based on the button state
                return new ColorStateList(
                     new int[][] {
                        new int[]{Android.Resource.Attribute.StateSelected},
                        new int[]{-Android.Resource.Attribute.StateSelected}
                     },
                     colors 
                );
        }
        /// <summary>
        /// Graphite text while selected and the title color otherwise; the order of the specs
        /// matches the order of the colors.
        /// </summary>
        public ColorStateList GetSelectedTitlesLight(Context context)
        {
            var theme = context.Resources.NewTheme();
                
            int[] colors =new int [] {
                (int) _context.Resources.GetColor (Resource.Color.graphiteTextColor, theme),
                (int) _context.Resources.GetColor(Resource.Color.titleTextColor, theme)
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                 new int[][] {
                    new int[]{Android.Resource.Attribute.StateSelected},
                    new int[]{-Android.Resource.Attribute.StateSelected}
                 },
                 colors 
            );
        }
        /// <summary>
        /// Both entries are graphite, so selection does not change the color.
        /// </summary>
        public ColorStateList GetSelectedTitles(Context context)
        {
            var theme = context.Resources.NewTheme();
                
            int[] colors =new int [] {
                (int) _context.Resources.GetColor (Resource.Color.graphiteTextColor, theme),
                (int) _context.Resources.GetColor (Resource.Color.graphiteTextColor, theme)
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                 new int[][] {
                     new int[]{Android.Resource.Attribute.StateSelected},
                     new int[]{-Android.Resource.Attribute.StateSelected}
                 },
                 colors 
      
            );
        }

        public ColorStateList GetTransparentColor
        {
            get
            {
                // A new list is built on every read. With only three positive specs, a view that
                // is not window-focused, enabled or focused matches no entry and gets the list's
                // default color.
                int[] colors = new int[] {(int) Android.Graphics.Color.Transparent, (int) Android.Graphics.Color.Transparent, (int)Android.Graphics.Color.Transparent};

                return new ColorStateList(
                    new int[][]
                    {
                        new int[] {Android.Resource.Attribute.StateWindowFocused},
                        new int[] {Android.Resource.Attribute.StateEnabled},                        
                        new int[] {Android.Resource.Attribute.StateFocused}
                                              
                    },
                    colors
                );
            }
        }
        public ColorStateList GetDarkButtonColorStateList(Context context)
        {
            var theme = context.Resources.NewTheme();
                
            // Three positive specs, as in GetTransparentColor, so a disabled, unfocused view in an
            // unfocused window matches no entry.
            int[] colors =new int [] {
                (int) _context.Resources.GetColor( Resource.Color.colorSecondaryDark, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorSecondaryDark, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorSecondaryDark, theme)
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                new int[][] {
                    new int[]{Android.Resource.Attribute.StateWindowFocused},
                    new int[]{Android.Resource.Attribute.StateEnabled},
                    new int[]{Android.Resource.Attribute.StateFocused}
                },
                colors 
            );  
        }

        /// <summary>
        /// Eight-state layout in colorSecondaryLignht, paired by index like the other eight-entry
        /// builders.
        /// </summary>
        public ColorStateList GetSecondaryButtonColorStateList(Context context)
        {
            var theme = context.Resources.NewTheme();
                
            int[] colors =new int [] {
                (int) _context.Resources.GetColor( Resource.Color.colorSecondaryLignht, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorSecondaryLignht, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorSecondaryLignht, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorSecondaryLignht, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorSecondaryLignht, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorSecondaryLignht, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorSecondaryLignht, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorSecondaryLignht, theme)
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                new int[][] {
                    new int[]{Android.Resource.Attribute.StateWindowFocused},
                    new int[]{Android.Resource.Attribute.StateEnabled},
                    new int[]{Android.Resource.Attribute.StateFocused},
                    new int[]{Android.Resource.Attribute.StateActivated},
                    new int[]{Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateFocused},
                    new int[]{-Android.Resource.Attribute.StatePressed},
                    new int[]{-Android.Resource.Attribute.StateWindowFocused}
                },
                colors 
      
            );
        }


        public ColorStateList GetHintColorStateList(Context context)
        {
            var theme = context.Resources.NewTheme();

            // Order decides the result: a pressed view takes colorBackgroundDark from the first
            // entry even if it is also focused, while a focused view that is not pressed gets
            // secondary. The five colors pair with the five specs by index.
            int[] colors = new int[]
            {
                (int) _context.Resources.GetColor(Resource.Color.colorBackgroundDark, theme),
                (int) _context.Resources.GetColor(Resource.Color.secondary, theme),
                (int) _context.Resources.GetColor(Resource.Color.secondary, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorBackgroundDark, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorBackgroundDark, theme)
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                new int[][]
                {
                    new int[] {Android.Resource.Attribute.StatePressed},
                    new int[] {Android.Resource.Attribute.StateFocused},
                    new int[] {Android.Resource.Attribute.StateSelected},
                    new int[] {Android.Resource.Attribute.StateChecked},
                    new int[] {Android.Resource.Attribute.StateWindowFocused}
                },
                colors
            );
        }

        public ColorStateList SwitchThumbColors(Context context)
        {
            var theme = context.Resources.NewTheme();

            // Checked thumbs take colorSecondaryLignht, unchecked ones colorBackgroundDark; the
            // negated spec makes sure every state matches.
            int[] colors = new int[]
            {
                (int) _context.Resources.GetColor(Resource.Color.colorSecondaryLignht, theme),
                (int) _context.Resources.GetColor(Resource.Color.colorBackgroundDark, theme),
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                new int[][]
                {
                    new int[] {Android.Resource.Attribute.StateChecked},
                    new int[] {-Android.Resource.Attribute.StateChecked}
                },
                colors
            );
        }

        public ColorStateList SwitchThumbTrackColors(Context context)
        {
            var theme = context.Resources.NewTheme();

            // Only a checked spec exists, so an unchecked switch matches no entry and falls back
            // to the list's default color.
            int[] colors = new int[]
            {
                (int) _context.Resources.GetColor(Resource.Color.colorSecondaryDark, theme),
            };
            // Return the color state list that will change based on the button state
            return new ColorStateList(
                new int[][]
                {
                    new int[] {Android.Resource.Attribute.StateChecked},
                },
                colors
            );
        }
    }
}
