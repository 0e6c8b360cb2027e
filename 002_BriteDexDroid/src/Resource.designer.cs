#pragma warning disable 1591

namespace BriteDex.Droid {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Drawable {
			
			public const int alert = 2131230720;
			public const int apple = 2131230746;
			public const int btn_fb = 2131230747;
			public const int btn_google_light_normal = 2131230748;
			public const int bubble_car_black = 2131230749;
			public const int bubble_car_green = 2131230750;
			public const int bubble_car_red = 2131230751;
			public const int bubble_car_yellow = 2131230752;
			public const int bubble_closed = 2131230753;
			public const int cam = 2131230754;
			public const int car_black = 2131230721;
			public const int car_green = 2131230722;
			public const int car_red = 2131230723;
			public const int car_white = 2131230724;
			public const int car_yellow = 2131230725;
			public const int checkup = 2131230755;
			public const int closed = 2131230726;
			public const int distance = 2131230756;
			public const int fm = 2131230757;
			public const int gpl = 2131230758;
			public const int hamburger = 2131230759;
			public const int iconwebcam = 2131230727;
			public const int info = 2131230728;
			public const int limiti = 2131230760;
			public const int logo_launch_screen = 2131230761;
			public const int logo_topbar = 2131230762;
			public const int magnifier_eng = 2131230729;
			public const int magnifier_fra = 2131230730;
			public const int magnifier_ita = 2131230731;
			public const int meteo = 2131230732;
			public const int meteo_red = 2131230733;
			public const int pin_alert = 2131230734;
			public const int pin_black = 2131230735;
			public const int pin_closed = 2131230736;
			public const int pin_green = 2131230737;
			public const int pin_info = 2131230738;
			public const int pin_red = 2131230739;
			public const int pin_yellow = 2131230740;
			public const int reload_blue = 2131230763;
			public const int sorpasso = 2131230764;
			public const int truck_black = 2131230741;
			public const int truck_green = 2131230742;
			public const int truck_red = 2131230743;
			public const int truck_white = 2131230744;
			public const int truck_yellow = 2131230745;
		}
		
		public partial class Id {
			
			public const int InfoWindowBtn = 2131361792;
			public const int InfoWindowImage = 2131361793;
			public const int InfoWindowImageTemperature = 2131361794;
			public const int InfoWindowLabel = 2131361795;
			public const int InfoWindowQueue = 2131361796;
			public const int InfoWindowTemperature = 2131361797;
		}
		
		public partial class Layout {
			
			public const int InfoWindow = 2131558400;
			public const int InfoWindowFull = 2131558401;
		}
		
		public partial class Style
		{
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}
		}
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7f120000
			public const int image_share_filepaths = 2131886080;
			
			// aapt resource value: 0x7f120001
			public const int standalone_badge = 2131886081;
			
			// aapt resource value: 0x7f120002
			public const int standalone_badge_gravity_bottom_end = 2131886082;
			
			// aapt resource value: 0x7f120003
			public const int standalone_badge_gravity_bottom_start = 2131886083;
			
			// aapt resource value: 0x7f120004
			public const int standalone_badge_gravity_top_start = 2131886084;
			
			// aapt resource value: 0x7f120005
			public const int standalone_badge_offset = 2131886085;
			
			// aapt resource value: 0x7f120006
			public const int xamarin_essentials_fileprovider_file_paths = 2131886086;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
