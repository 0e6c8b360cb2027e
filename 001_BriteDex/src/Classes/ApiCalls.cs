/*
 * Static async gateway from the app to its REST backend, a weather endpoint and a Graph profile
 * lookup, turning JSON replies into Models objects. Most methods pick an Accept-Language value
 * from the current culture, open a fresh HttpClient, and send either a GET or a POST whose body is
 * the shared serializer's JSON of the argument. They then walk the parsed JsonValue tree by hand,
 * field by field, into model objects. Endpoint URLs are fixed in static initializers from a base
 * domain that environment variables can override, so they depend on declaration order and are set
 * once per process. Data-returning methods report failure as null, Message-returning ones as
 * status false with a fixed description, and the profile lookup lets exceptions reach its caller.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Json;
using System.Net.Http;
using BriteDex.Models;
using System.Xml.Serialization;
using Nancy.Json;




namespace BriteDex.Classes
{
    /// <summary>
    /// Holds no per-instance state: every member is static, and the only shared objects are the URL
    /// strings and one serializer, so the methods can be called in any order without setup.
    /// </summary>
    public class ApiCalls
    {
       /// <summary>
       /// Base address for the backend and the localized web pages, read from BRITEDEX_URLDOMAIN
       /// when the type initializes. It is public and writable, but the endpoint strings below copy
       /// its value at initialization, so assigning it later changes none of them.
       /// </summary>
       public static string urldomain = Environment.GetEnvironmentVariable("BRITEDEX_URLDOMAIN") ?? "https://www.transit-portal.example";
       /// <summary>
       /// Weather service root; only WeatherAsync uses it, appending its own path and query string.
       /// </summary>
       private static string weatherDomain = Environment.GetEnvironmentVariable("BRITEDEX_WEATHER_URL") ?? "https://api.openweathermap.org";
       /// <summary>
       /// Graph root used only by GetFacebookProfileAsync; like the other domains it is fixed once
       /// the type has initialized.
       /// </summary>
       private static string graphDomain = Environment.GetEnvironmentVariable("BRITEDEX_GRAPH_URL") ?? "https://graph.facebook.com";

       /// <summary>
       /// Path prefix shared by the backend routes; settingsUrl, for example, becomes urldomain +
       /// "/app/api/v1" + "/settings".
       /// </summary>
       private static string urlapi = "/app/api/v1";
       /// <summary>
       /// Static field initializers run in textual order, so urldomain and urlapi must stay
       /// declared above these lines. Moved below, they would still be null here, and the
       /// concatenation would yield bare paths such as "/settings" that new Uri rejects when a
       /// method runs.
       /// </summary>
       private static string settingsUrl = urldomain + urlapi + "/settings";
        private static string settingsReloadUrl = urldomain + urlapi + "/settings-reload";
        private static string newsUrl = urldomain + urlapi + "/newslist";
        private static string faqsUrl = urldomain + urlapi + "/faqs";
        private static string contactsUrl = urldomain + urlapi + "/contacts/send";
        private static string registerUrl = urldomain + urlapi + "/account/register";
        private static string loginUrl = urldomain + urlapi + "/account/login";
        private static string editProfileUrl = urldomain + urlapi + "/account/editprofile";
        private static string userDataUrl = urldomain + urlapi + "/account/userdata";
        /// <summary>
        /// Target of TicketAsync, which posts a serialized CheckTicket to it.
        /// </summary>
        private static string userTicketUrl = urldomain + urlapi + "/account/checkticket";

        /// <summary>
        /// Journey routes: JourneyDetailAsync appends "/" and the numeric id to this base, while
        /// plan, delete and insert each POST a serialized Journey to their own sub-route.
        /// </summary>
        private static string journeyUrl = urldomain + urlapi + "/journey";
        private static string deleteJourneyUrl = urldomain + urlapi + "/journey/delete";
        private static string planJourneyUrl = urldomain + urlapi + "/journey/plan";
        private static string insertJourneyUrl = urldomain + urlapi + "/journey/insert";

        /// <summary>
        /// The culture is read once, when the type initializes. it-IT and fr-FR get their own page,
        /// and any other culture name falls back to en-US, so de-DE gives the /en-US/ path. A
        /// culture change later in the process does not refresh these strings.
        /// </summary>
        public static string UrlRecoveryPassword =  System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT" ? urldomain + "/it-IT/forgot-app-password?app=1" : System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR" ? urldomain + "/fr-FR/forgot-app-password?app=1" : urldomain + "/en-US/forgot-app-password?app=1" ;
        /// <summary>
        /// Same three-way culture choice as UrlRecoveryPassword, with a different localized slug
        /// for each language.
        /// </summary>
        public static string UrlTariffe = System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT" ? urldomain + "/it-IT/classificazione-veicoli-e-tariffe-app?app=1" : System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR" ? urldomain + "/fr-FR/classification-vehicules-et-tarifs-app?app=1" : urldomain + "/en-US/vehicles-classification-and-tolls-app?app=1" ;
        /// <summary>
        /// Third page chosen the same way; all three keep the app=1 query parameter.
        /// </summary>
        public static string UrlCalendarioLavori = System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT" ? urldomain + "/it-IT/calendario-lavori?app=1" : System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR" ? urldomain + "/fr-FR/horaire-de-travail?app=1" : urldomain + "/en-US/work-schedule?app=1" ;

        //TRAFFIC
        private static string trafficUrl = urldomain + urlapi + "/traffic";

        /// <summary>
        /// One serializer is shared by every POST method to build the JSON request body from the
        /// model passed in, so the body's keys are whatever members that model exposes.
        /// </summary>
        private static JavaScriptSerializer js = new JavaScriptSerializer();

        // SETTINGS DOWNLOAD
        public static async Task<Setting> SettingsAsync(string language)
        {
            // The language argument only switches the culture lookup on; its text is never
            // compared. With a non-empty argument, a CurrentCulture of it-IT or fr-FR is sent as
            // is and any other culture becomes en-US. With null or empty, en-US is sent regardless
            // of culture. The same block opens most methods below.
            string c = "en-US" ;
            if (!String.IsNullOrEmpty(language))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }
            
            // Created before the request, so a reply that lacks some sections still yields a
            // Setting whose missing parts stay at their defaults.
            Setting s = new Setting();
            // The outer try covers creating the client and sending the request, so connection,
            // timeout or URI errors turn into a null result.
            try
			{
				// A new client is made for each call and disposed with the using block; headers
				// added to it affect only this request.
				using (var client = new HttpClient())
				{   
                    
					// IMPOSTO LINGUA
					client.DefaultRequestHeaders.Add("Accept-Language", c);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.GetAsync(new Uri(settingsUrl)))
					{
                        // The inner try covers reading and mapping the body. Any exception there,
                        // including a failed conversion of a single field, discards the partial
                        // Setting and returns null.
                        try
                        {
                            // The HTTP status code is not examined, so an error reply's body goes
                            // through the same parsing as a success body.
                            string result = await r.Content.ReadAsStringAsync();
                            System.Console.WriteLine("Settings scaricate");

                            // An empty body skips parsing and returns the still-empty Setting
                            // rather than null.
                            if (!string.IsNullOrEmpty(result))
                            {
                                // Parse throws on malformed text, and the inner catch then turns
                                // that into null.
                                JsonValue anyJson = JsonValue.Parse(result);
                                if (anyJson != null)
                                {
                                    // Every payload section lives under a top-level data object;
                                    // when data is null, the empty Setting is returned.
                                    JsonValue data = anyJson["data"];

                                    if (data != null)
                                    {
                                        // labels
                                        if (data["labels"] != null && data["labels"].Count > 0)
                                        {
                                            // A list is built only when labels holds at least one
                                            // entry, so an empty array leaves s.labels at its
                                            // Setting default instead of an empty list.
                                            var labels = new List<Labels>();
                                            // Walks the same array that was just tested through
                                            // data; each element contributes one key and one
                                            // value.
                                            foreach (JsonValue item in anyJson["data"]["labels"])
                                            {
                                                Labels appo = new Labels();
                                                appo.Key = item["key"];
                                                appo.Value = item["value"];
                                                labels.Add(appo);
                                            }
                                            s.labels = labels;
                                        }

                                        // map
                                        if (data["map"] != null)
                                        {
                                            // The Map is assembled from four independent sections:
                                            // info, etat, evt and temps. Each section object is
                                            // created and assigned even when its JSON is null, so
                                            // a present map always yields non-null info, etat, evt
                                            // and temps, possibly with empty contents.
                                            Map m = new Map();

                                            JsonValue map = data["map"];
                                            if (map != null)
                                            {
                                                // info
                                                TemperatureList tl = new TemperatureList();
                                                // Temperatures sit two levels down, at
                                                // map.info.temperature, and each entry pairs a
                                                // country with its degrees; an empty or null array
                                                // leaves tl.temperature unset.
                                                var infos = map["info"];
                                                if (infos != null)
                                                {
                                                    var temperatures = infos["temperature"];
                                                    if (temperatures != null && temperatures.Count > 0)
                                                    {
                                                        var temperature = new List<Temperature>();
                                                        foreach (JsonValue item in temperatures)
                                                        {
                                                            Temperature appo = new Temperature();
                                                            appo.country = item["country"];
                                                            appo.degrees = item["degrees"];
                                                            temperature.Add(appo);
                                                        }
                                                        tl.temperature = temperature;
                                                    }
                                                }
                                                m.info = tl;
                                                // Copied straight from the map object, with no
                                                // parsing into a date here.
                                                m.lastUpdate = map["lastUpdate"];

                                                // etat
                                                TrattoList stato = new TrattoList();
                                                // Road section states come from map.etat.troncon,
                                                // each entry giving a tratto and its stato, in the
                                                // order the server sends them.
                                                var etats = map["etat"];
                                                if (etats != null)
                                                {
                                                    var tronconi = etats["troncon"];
                                                    if (tronconi != null && tronconi.Count > 0)
                                                    {
                                                        var troncone = new List<Tratto>();
                                                        foreach (JsonValue item in tronconi)
                                                        {
                                                            Tratto appo = new Tratto();
                                                            appo.tratto = item["tratto"];
                                                            appo.stato = item["stato"];
                                                            troncone.Add(appo);
                                                        }
                                                        stato.troncon = troncone;
                                                    }
                                                }
                                                m.etat = stato;

                                                // evt
                                                EvenementTrafic evt = new EvenementTrafic();
                                                var evts = map["evt"];
                                                if (evts != null)
                                                {
                                                    // Events sit three levels deep, at
                                                    // map.evt.evenementTrafic.evenement; elist is
                                                    // created as soon as evt exists.
                                                    EvenementList elist = new EvenementList();
                                                    var evntraffics = evts["evenementTrafic"];
                                                    if (evntraffics != null)
                                                    {
                                                        var eventos = evntraffics["evenement"];
                                                        if (eventos != null && eventos.Count > 0)
                                                        {
                                                            var even = new List<Evenement>();
                                                            foreach (JsonValue item in eventos)
                                                            {
                                                                Evenement appo = new Evenement();
                                                                appo.type = item["type"];
                                                                appo.nature = item["nature"];
                                                                appo.idLocalisant = item["idLocalisant"];
                                                                appo.typeLoc = item["typeLoc"];
                                                                // synthese is optional for each event. The Ligne is
                                                                // attached only when both synthese and its
                                                                // ligneString are non-null; otherwise appo.synthese
                                                                // keeps its default.
                                                                if(item["synthese"] != null && item["synthese"]["ligneString"] != null)
                                                                {
                                                                    Ligne li = new Ligne();
                                                                    li.ligneString = item["synthese"]["ligneString"];
                                                                    appo.synthese = li;
                                                                }
                                                                even.Add(appo);
                                                            }
                                                            elist.evenement = even;
                                                        }
                                                    }
                                                    // Assigned whenever evt itself is present, so an evt
                                                    // without evenementTrafic still yields an empty
                                                    // EvenementList rather than none.
                                                    evt.evenementTrafic = elist;
                                                    
                                                }
                                                m.evt = evt;

                                                // temps
                                                Equipements te = new Equipements();
                                                var temps = map["temps"];
                                                if (temps != null)
                                                {
                                                    // Equipment readings come from
                                                    // map.temps.equipements.equipement, each with id,
                                                    // temps and type; the nesting mirrors the evt
                                                    // section.
                                                    EquipementList eq = new EquipementList();
                                                    var equips = temps["equipements"];
                                                    if (equips != null)
                                                    {
                                                        var equipes = equips["equipement"];
                                                        if (equipes != null && equipes.Count > 0)
                                                        {
                                                            var equip = new List<Equipement>();
                                                            foreach (JsonValue item in equipes)
                                                            {
                                                                Equipement appo = new Equipement();
                                                                appo.id = item["id"];
                                                                appo.temps = item["temps"];
                                                                appo.type = item["type"];
                                                                equip.Add(appo);
                                                            }
                                                            eq.equipement = equip;
                                                        }
                                                    }
                                                    // As with events, the container is set whenever
                                                    // temps is present, even if its inner list is
                                                    // absent.
                                                    te.equipements = eq;
                                                }
                                                m.temps = te;

                                            }
                                            // Assigned only when data.map is non-null; otherwise
                                            // s.map keeps its default.
                                            s.map = m;
                                        }

                                        
                                        // webcams
                                        if (data["webcams"] != null)
                                        {
                                            // Webcams are keyed by language, it and fr, and each
                                            // side is mapped only when its object is present.
                                            WebcamZone wz = new WebcamZone();
                                            var webcam = data["webcams"];

                                            // italiano
                                            if (webcam["it"] != null)
                                            {
                                                var wit = webcam["it"];
                                                if (wit != null)
                                                {
                                                    // Each Webcam carries three views, pedaggio, portale
                                                    // and area, and each view has a value, an image and
                                                    // a datetime field, copied one to one.
                                                    Webcam wc = new Webcam();
                                                    wc.pedaggio = wit["pedaggio"];
                                                    wc.portale = wit["portale"];
                                                    wc.area = wit["area"];
                                                    wc.pedaggioImage = wit["pedaggioImage"];
                                                    wc.portaleImage = wit["portaleImage"];
                                                    wc.areaImage = wit["areaImage"];
                                                    wc.pedaggioDatetime = wit["pedaggioDatetime"];
                                                    wc.portaleDatetime = wit["portaleDatetime"];
                                                    wc.areaDatetime = wit["areaDatetime"];
                                                    wz.it = wc;
                                                }
                                            }

                                            // francese
                                            if (webcam["fr"] != null)
                                            {
                                                var wfr = webcam["fr"];
                                                if (wfr != null)
                                                {
                                                    // Same mapping as the it block, reading the fr
                                                    // object into wz.fr.
                                                    Webcam wc = new Webcam();
                                                    wc.pedaggio = wfr["pedaggio"];
                                                    wc.portale = wfr["portale"];
                                                    wc.area = wfr["area"];
                                                    wc.pedaggioImage = wfr["pedaggioImage"];
                                                    wc.portaleImage = wfr["portaleImage"];
                                                    wc.areaImage = wfr["areaImage"];
                                                    wc.pedaggioDatetime = wfr["pedaggioDatetime"];
                                                    wc.portaleDatetime = wfr["portaleDatetime"];
                                                    wc.areaDatetime = wfr["areaDatetime"];
                                                    wz.fr = wc;
                                                }
                                            }
                                            // Set whenever data.webcams is non-null, even if
                                            // neither language object is present.
                                            s.webcams = wz;

                                        }   
                                        
                                        // vehicles
                                        if (data["vehicles"] != null && data["vehicles"].Count > 0)
                                        {
                                            // Same pattern as labels: a list is built only for a
                                            // non-empty array, with one model per element copying
                                            // id, the two id fields, title and icon.
                                            var vehicles = new List<Vehicle>();
                                            foreach (JsonValue item in data["vehicles"])
                                            {
                                                Vehicle appo = new Vehicle();
                                                appo.id = item["id"];
                                                appo.classeVeicoloId = item["classeVeicoloId"];
                                                appo.typeVeicoloId = item["typeVeicoloId"];
                                                appo.title = item["title"];
                                                appo.icon = item["icon"];
                                                vehicles.Add(appo);
                                            }
                                            s.vehicles = vehicles;
                                        }

                                        // vehiclesClasses
                                        if (data["vehiclesClasses"] != null && data["vehiclesClasses"].Count > 0)
                                        {
                                            // Vehicle classes follow the same pattern and add a
                                            // description that plain vehicles do not read.
                                            var vehiclesClasses = new List<VehicleClass>();
                                            foreach (JsonValue item in data["vehiclesClasses"])
                                            {
                                                VehicleClass appo = new VehicleClass();
                                                appo.id = item["id"];
                                                appo.title = item["title"];
                                                appo.icon = item["icon"];
                                                appo.description = item["description"];
                                                vehiclesClasses.Add(appo);
                                            }
                                            s.vehiclesClasses = vehiclesClasses;
                                        }

                                        // vehiclesTypes
                                        if (data["vehiclesTypes"] != null && data["vehiclesTypes"].Count > 0)
                                        {
                                            var vehiclesTypes = new List<VehicleType>();
                                            foreach (JsonValue item in data["vehiclesTypes"])
                                            {
                                                VehicleType appo = new VehicleType();
                                                appo.id = item["id"];
                                                appo.title = item["title"];
                                                vehiclesTypes.Add(appo);
                                            }
                                            s.vehiclesTypes = vehiclesTypes;
                                        }

                                        // profile
                                        if (data["profiles"] != null && data["profiles"].Count > 0)
                                        {
                                            // Profiles copy id, title and slug; as with the other
                                            // lists, an empty array leaves s.profiles unset.
                                            var profiles = new List<Profile>();
                                            foreach (JsonValue item in data["profiles"])
                                            {
                                                Profile appo = new Profile();
                                                appo.id = item["id"];
                                                appo.title = item["title"];
                                                appo.slug = item["slug"];
                                                profiles.Add(appo);
                                            }
                                            s.profiles = profiles;
                                        }

                                        // alerts 
                                        if (data["alerts"] != null) 
                                        {
                                            // alerts and informations are assigned whole, without
                                            // walking their contents; whatever conversion the
                                            // target field needs happens on this assignment, and a
                                            // failing conversion ends in the inner catch.
                                            s.alerts = data["alerts"];
                                        }

                                        // informations
                                        if (data["informations"] != null) 
                                        {
                                            s.informations = data["informations"];
                                        }

                                        // The popup is a single object rather than an array, so
                                        // only its title and slug are read into one Popup.
                                        if(data["popup"] != null)
                                        {
                                            JsonValue popup = data["popup"];
                                            Models.Popup popupModel = new Models.Popup();
                                            popupModel.title = popup["title"];
                                            popupModel.slug = popup["slug"];
                                            s.popup = popupModel;
                                        }
                                                                              
                                    }
                                }
                            }
							// Reached after a full parse and also after the empty-body and
							// null-data shortcuts, so a non-null result does not prove the server
							// sent any data.
							return s;
						}
						catch (Exception)
						{
							// Failure while reading, parsing or mapping the body.
							return null;
						}
					};
				}
			}
			catch (Exception)
			{
				// Failure on the request side, caught by the outer try.
				return null;
			}
        }


        // SETTINGS RELOAD
        public static async Task<Setting> ReloadSettingsAsync(string language)
        {
            // Same language choice as SettingsAsync.
            string c = "en-US" ;
            if (!String.IsNullOrEmpty(language))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }

            // Only map, webcams and alerts are filled here. Labels, vehicles, profiles,
            // informations and popup stay at their defaults, so replacing a full Setting with this
            // result drops those parts.
            Setting s = new Setting();
            try
            {
                using (var client = new HttpClient())
                {

                    // IMPOSTO LINGUA
                    client.DefaultRequestHeaders.Add("Accept-Language", c);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.GetAsync(new Uri(settingsReloadUrl)))
                    {
                        try
                        {
                            // Fetched from settingsReloadUrl; as in SettingsAsync, the body is
                            // parsed whatever the status code.
                            string result = await r.Content.ReadAsStringAsync();
                            System.Console.WriteLine("Settings reload scaricate");

                            if (!string.IsNullOrEmpty(result))
                            {
                                JsonValue anyJson = JsonValue.Parse(result);
                                if (anyJson != null)
                                {
                                    JsonValue data = anyJson["data"];

                                    if (data != null)
                                    {
                                        // map
                                        if (data["map"] != null)
                                        {
                                            // The map is mapped step for step as in SettingsAsync,
                                            // so a change to the map shape has to be made in both
                                            // methods.
                                            Map m = new Map();

                                            JsonValue map = data["map"];
                                            if (map != null)
                                            {
                                                // info
                                                TemperatureList tl = new TemperatureList();
                                                var infos = map["info"];
                                                if (infos != null)
                                                {
                                                    var temperatures = infos["temperature"];
                                                    if (temperatures != null && temperatures.Count > 0)
                                                    {
                                                        var temperature = new List<Temperature>();
                                                        foreach (JsonValue item in temperatures)
                                                        {
                                                            Temperature appo = new Temperature();
                                                            appo.country = item["country"];
                                                            appo.degrees = item["degrees"];
                                                            temperature.Add(appo);
                                                        }
                                                        tl.temperature = temperature;
                                                    }
                                                }
                                                m.info = tl;
                                                m.lastUpdate = map["lastUpdate"];

                                                // etat
                                                TrattoList stato = new TrattoList();
                                                var etats = map["etat"];
                                                if (etats != null)
                                                {
                                                    var tronconi = etats["troncon"];
                                                    if (tronconi != null && tronconi.Count > 0)
                                                    {
                                                        var troncone = new List<Tratto>();
                                                        foreach (JsonValue item in tronconi)
                                                        {
                                                            Tratto appo = new Tratto();
                                                            appo.tratto = item["tratto"];
                                                            appo.stato = item["stato"];
                                                            troncone.Add(appo);
                                                        }
                                                        stato.troncon = troncone;
                                                    }
                                                }
                                                m.etat = stato;

                                                // evt
                                                EvenementTrafic evt = new EvenementTrafic();
                                                var evts = map["evt"];
                                                if (evts != null)
                                                {
                                                    EvenementList elist = new EvenementList();
                                                    var evntraffics = evts["evenementTrafic"];
                                                    if (evntraffics != null)
                                                    {
                                                        var eventos = evntraffics["evenement"];
                                                        if (eventos != null && eventos.Count > 0)
                                                        {
                                                            var even = new List<Evenement>();
                                                            foreach (JsonValue item in eventos)
                                                            {
                                                                Evenement appo = new Evenement();
                                                                appo.type = item["type"];
                                                                appo.nature = item["nature"];
                                                                appo.idLocalisant = item["idLocalisant"];
                                                                appo.typeLoc = item["typeLoc"];
                                                                if (item["synthese"] != null && item["synthese"]["ligneString"] != null)
                                                                {
                                                                    Ligne li = new Ligne();
                                                                    li.ligneString = item["synthese"]["ligneString"];
                                                                    appo.synthese = li;
                                                                }
                                                                even.Add(appo);
                                                            }
                                                            elist.evenement = even;
                                                        }
                                                    }
                                                    evt.evenementTrafic = elist;

                                                }
                                                m.evt = evt;

                                                // temps
                                                Equipements te = new Equipements();
                                                var temps = map["temps"];
                                                if (temps != null)
                                                {
                                                    EquipementList eq = new EquipementList();
                                                    var equips = temps["equipements"];
                                                    if (equips != null)
                                                    {
                                                        var equipes = equips["equipement"];
                                                        if (equipes != null && equipes.Count > 0)
                                                        {
                                                            var equip = new List<Equipement>();
                                                            foreach (JsonValue item in equipes)
                                                            {
                                                                Equipement appo = new Equipement();
                                                                appo.id = item["id"];
                                                                appo.temps = item["temps"];
                                                                appo.type = item["type"];
                                                                equip.Add(appo);
                                                            }
                                                            eq.equipement = equip;
                                                        }
                                                    }
                                                    te.equipements = eq;
                                                }
                                                m.temps = te;

                                            }
                                            s.map = m;
                                        }

                                        // webcams
                                        if (data["webcams"] != null)
                                        {
                                            // Webcams are mapped exactly as in SettingsAsync, with
                                            // each language side optional.
                                            WebcamZone wz = new WebcamZone();
                                            var webcam = data["webcams"];

                                            // italiano
                                            if (webcam["it"] != null)
                                            {
                                                var wit = webcam["it"];
                                                if (wit != null)
                                                {
                                                    Webcam wc = new Webcam();
                                                    wc.pedaggio = wit["pedaggio"];
                                                    wc.portale = wit["portale"];
                                                    wc.area = wit["area"];
                                                    wc.pedaggioImage = wit["pedaggioImage"];
                                                    wc.portaleImage = wit["portaleImage"];
                                                    wc.areaImage = wit["areaImage"];
                                                    wc.pedaggioDatetime = wit["pedaggioDatetime"];
                                                    wc.portaleDatetime = wit["portaleDatetime"];
                                                    wc.areaDatetime = wit["areaDatetime"];
                                                    wz.it = wc;
                                                }
                                            }

                                            // francese
                                            if (webcam["fr"] != null)
                                            {
                                                var wfr = webcam["fr"];
                                                if (wfr != null)
                                                {
                                                    Webcam wc = new Webcam();
                                                    wc.pedaggio = wfr["pedaggio"];
                                                    wc.portale = wfr["portale"];
                                                    wc.area = wfr["area"];
                                                    wc.pedaggioImage = wfr["pedaggioImage"];
                                                    wc.portaleImage = wfr["portaleImage"];
                                                    wc.areaImage = wfr["areaImage"];
                                                    wc.pedaggioDatetime = wfr["pedaggioDatetime"];
                                                    wc.portaleDatetime = wfr["portaleDatetime"];
                                                    wc.areaDatetime = wfr["areaDatetime"];
                                                    wz.fr = wc;
                                                }
                                            }
                                            s.webcams = wz;

                                        }

                                        // alerts 
                                        if (data["alerts"] != null)
                                        {
                                            // alerts are passed through whole, as in the full
                                            // download.
                                            s.alerts = data["alerts"];
                                        }

                                    }
                                }
                            }
                            // An empty body or null data still returns the mostly empty Setting.
                            return s;
                        }
                        catch (Exception)
                        {
                            // Any exception on the body side yields null, discarding what was
                            // already mapped.
                            return null;
                        }
                    };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        
        


        // NEWS LIST
        public static async Task<NewsList> NewsAsync(string language)
        {
			// Same language choice as SettingsAsync: a non-empty language together with an it-IT
			// or fr-FR culture, otherwise en-US.
			string c = "en-US" ;
            if (!String.IsNullOrEmpty(language))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }

            // The list holds two independent arrays, categories and items, and either can stay
            // unset when the server sends none.
            NewsList n = new NewsList();
            try
			{
				using (var client = new HttpClient())
				{   

					// IMPOSTO LINGUA
					client.DefaultRequestHeaders.Add("Accept-Language", c);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.GetAsync(new Uri(newsUrl)))
					{
                        try
                        {
                            // No paging or filter parameters are sent, so one GET returns the
                            // whole list for the chosen language.
                            string result = await r.Content.ReadAsStringAsync();
							System.Console.WriteLine("News scaricate");

							if (!string.IsNullOrEmpty(result))
							{
								JsonValue anyJson = JsonValue.Parse(result);
								if (anyJson != null)
								{
                                    // Both arrays sit under data; when data is null, an empty
                                    // NewsList is returned.
                                    JsonValue data = anyJson["data"];
                                    if (data != null)
                                    {
                                        // categories
                                        if (data["categories"] != null && data["categories"].Count > 0)
                                        {
                                            // News categories carry an icon, which the FAQ
                                            // categories below do not read.
                                            var categories = new List<Category>();
                                            foreach (JsonValue item in data["categories"])
                                            {
                                                Category appo = new Category();
                                                appo.id = item["id"];
                                                appo.title = item["title"];
                                                appo.icon = item["icon"];
                                                categories.Add(appo);
                                            }
                                            n.categories = categories;
                                        }

                                        // items
                                        if (data["items"] != null && data["items"].Count > 0)
                                        {
                                            // Each item points to a category through categoryId;
                                            // evidenza, icon and date are copied as sent, without
                                            // conversion here.
                                            var items = new List<Item>();
                                            foreach (JsonValue item in data["items"])
                                            {
                                                Item appo = new Item();
                                                appo.id = item["id"];
                                                appo.title = item["title"];
                                                appo.slug = item["slug"];
                                                appo.image = item["image"];
                                                appo.categoryId = item["categoryId"];
                                                appo.evidenza = item["evidenza"];
                                                appo.icon = item["icon"];
                                                appo.date = item["date"];
                                                items.Add(appo);
                                            }
                                            n.items = items;
                                        }
                                    }


								}
							}
							// Returned even when nothing was parsed, so an empty NewsList and null
							// mean different things: empty reply versus failure.
							return n;
						}
						catch (Exception)
						{
							return null;
						}
					};
				}
			}
			catch (Exception)
			{
				return null;
			}
        }

        // NEWS DETAIL
        public static async Task<News> NewsDetailAsync(string slug, string language)
        {
            // Same language choice as the list call.
            string c = "en-US" ;
            if (!String.IsNullOrEmpty(language))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }
            
            // Filled from data. The article is selected by appending "/" and the slug to newsUrl.
            News n = new News();
            try
            {
                using (var client = new HttpClient())
                {

                    // IMPOSTO LINGUA
                    client.DefaultRequestHeaders.Add("Accept-Language", c);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.GetAsync(new Uri(newsUrl + "/" + slug)))
                    {
                        try
                        {
                            // As in the list call, the body is parsed whatever the status code.
                            string result = await r.Content.ReadAsStringAsync();
                            System.Console.WriteLine("Detail News scaricata");

                            if (!string.IsNullOrEmpty(result))
                            {
                                JsonValue anyJson = JsonValue.Parse(result);
                                if (anyJson != null)
                                {
                                    JsonValue data = anyJson["data"];
                                    if (data != null)
                                    {
                                        // The header fields are read as soon as data is present; a
                                        // conversion failure on any of them ends in null through
                                        // the inner catch.
                                        n.id = data["id"];
                                        n.image = data["image"];
                                        n.slug = data["slug"];
                                        n.title = data["title"];
                                        n.date = data["date"];
                                        n.categoryId = data["categoryId"];

                                        // blocks
                                        if (data["blocks"] != null && data["blocks"].Count > 0)
                                        {
                                            var blocks = new List<Block>();
                                            foreach (JsonValue item in data["blocks"])
                                            {
                                                // Every block keeps its type, and the other fields
                                                // depend on it: Paragrafo fills text, Image fills
                                                // src, and any other type keeps only the type.
                                                Block appo = new Block();
                                                appo.type = item["type"];
                                                if ((string)item["type"] == "Paragrafo")
                                                {
                                                    appo.text = item["text"];
                                                }
                                                // The two checks are separate ifs, and since a type
                                                // string equals at most one literal, each block gets
                                                // text or src but not both.
                                                if ((string)item["type"] == "Image")
                                                {
                                                    appo.src = item["src"];
                                                }
                                                blocks.Add(appo);
                                            }
                                            n.blocks = blocks;
                                        }

                                        
                                    }


                                }
                            }
                            // Returned with whatever header fields and blocks were found; blocks
                            // stays unset when the array is empty.
                            return n;
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }       


        // FAQS LIST
        public static async Task<Faq> FaqsAsync(string language)
        {
            // Same language choice as the other GET calls.
            string c = "en-US";
            if (!String.IsNullOrEmpty(language)) {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }

            // Same two-array shape as NewsList, but each item can also carry its own blocks.
            Faq f = new Faq();
            try
            {
                using (var client = new HttpClient())
                {

                    // IMPOSTO LINGUA
                    client.DefaultRequestHeaders.Add("Accept-Language", c);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.GetAsync(new Uri(faqsUrl)))
                    {
                        try
                        {
                            string result = await r.Content.ReadAsStringAsync();
                            System.Console.WriteLine("Faqs scaricate");

                            if (!string.IsNullOrEmpty(result))
                            {
                                JsonValue anyJson = JsonValue.Parse(result);
                                if (anyJson != null)
                                {

                                    JsonValue data = anyJson["data"];
                                    if (data != null)
                                    {
                                        // categories
                                        if (data["categories"] != null && data["categories"].Count > 0)
                                        {
                                            // FAQ categories take only id and title.
                                            var categories = new List<Category>();
                                            foreach (JsonValue item in data["categories"])
                                            {
                                                Category appo = new Category();
                                                appo.id = item["id"];
                                                appo.title = item["title"];
                                                categories.Add(appo);
                                            }
                                            f.categories = categories;
                                        }

                                        // items
                                        if (data["items"] != null && data["items"].Count > 0)
                                        {
                                            var items = new List<Item>();
                                            foreach (JsonValue item in data["items"])
                                            {
                                                Item appo = new Item();
                                                appo.id = item["id"];
                                                appo.title = item["title"];

                                                // blocks sostituisce la risposta
                                                if (item["blocks"] != null && item["blocks"].Count > 0)
                                                {
                                                    // Every block keeps both type and text whatever its
                                                    // type, unlike NewsDetailAsync, which branches on
                                                    // the type.
                                                    var blocks = new List<Block>();
                                                    foreach (JsonValue blk in item["blocks"])
                                                    {
                                                        Block bloc = new Block();
                                                        bloc.type = blk["type"];
                                                        bloc.text = blk["text"];
                                                        blocks.Add(bloc);
                                                    }
                                                    appo.blocks = blocks;
                                                }

                                                // categoryId is read after the blocks; an item with
                                                // no blocks keeps its default blocks value.
                                                appo.categoryId = item["categoryId"];
                                                items.Add(appo);
                                            }
                                            f.items = items;
                                        }

                                    }


                                }
                            }
                            // As elsewhere, an empty body or null data still returns the empty Faq
                            // rather than null.
                            return f;
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        // REGISTER
        public static async Task<Message> RegisterAsync(User user, string language)
        {
            // Same language choice; the header lets the server localize its reply message.
            string c = "en-US" ;
            if (!String.IsNullOrEmpty(language))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }

            // DEFAULT FALSE
            Message response = new Message();
            // The result starts as a failure, so every early exit, and any reply without a
            // response object, reports status false.
            response.status = false;
            // Returned untouched when user is null, without any request.
            response.description = "user null";

            if (user == null)
            {
                return response; 
            }
            else 
            {
                // Cleared once user is known. If the reply has no response object, the caller gets
                // status false with an empty description.
                response.description = "";
            }

            // Serialization runs before the try, so an exception from the serializer reaches the
            // caller instead of becoming a failed Message.
            var con = new StringContent(js.Serialize(user), Encoding.UTF8, "application/json");
           
            try
			{
				// Unlike the data methods, there is no inner try: any exception from sending,
				// reading, parsing or converting lands in the single catch below.
				using (var client = new HttpClient())
				{

					// IMPOSTO LINGUA
					client.DefaultRequestHeaders.Add("Accept-Language", c);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.PostAsync(new Uri(registerUrl), con))
					{

						string result = await r.Content.ReadAsStringAsync();
						if (!string.IsNullOrEmpty(result))
						{
							JsonValue anyJson = JsonValue.Parse(result);
							if (anyJson != null)
							{
                                // The outcome sits in response.success and response.message, and
                                // both overwrite the defaults when present.
                                JsonValue res = anyJson["response"];
                                if (res != null)
                                {
                                    response.status = res["success"];
                                    response.description = res["message"];
                                }
                            }
						}                       
                    };
				}
			}
			catch (Exception)
			{
                // Overwrites any values already copied from the reply, so a late conversion
                // failure still reads as api register error.
                response.status = false;
                response.description = "api register error";
			}

            // A single exit for every path except the null-user case.
            return response;
        }

        // LOGIN
        public static async Task<Message> LoginAsync(User user)
        {
            // DEFAULT FALSE
            Message response = new Message();
            // Same defaults as RegisterAsync.
            response.status = false;
            response.description = "user null" ;

            if (user == null)
            {
                return response;
            }
            else
            {
                response.description = "";
            }

            // No Accept-Language header is added for login, so the reply message is not localized
            // by this method.
            var con = new StringContent(js.Serialize(user), Encoding.UTF8, "application/json");

            try
            {
                using (var client = new HttpClient())
                {
                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.PostAsync(new Uri(loginUrl), con))
                    {

                        string result = await r.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(result))
                        {
                            JsonValue anyJson = JsonValue.Parse(result);
                            if (anyJson != null)
                            {
                                JsonValue res = anyJson["response"];
                                if (res != null)
                                {
                                    response.status = res["success"];
                                    response.description = res["message"];
                                  
                                    // User data is read only on success; a failed login returns
                                    // status and message with no dati.
                                    if (response.status)
                                    {
                                        if (res["dati"] != null)
                                        {
                                            JsonValue dati = res["dati"];
                                            // A fresh User is built from dati, and the argument is
                                            // not modified, so the values to keep for later calls
                                            // are the ones in response.dati.
                                            User u = new User();
                                            u.UserId = dati["userId"];
                                            u.FirstName = dati["firstName"];
                                            u.LastName = dati["lastName"];
                                            // This Token field is what EditProfileAsync,
                                            // JourneyList and the journey calls put into their
                                            // Authorization header.
                                            u.Token = dati["token"];
                                            u.Email = dati["email"];
                                            u.Privacy = dati["privacy"];
                                            u.Profile = dati["idProfile"];
                                            u.Vehicle = dati["idVehicle"];
                                            u.LoginSocial = dati["loginSocial"];
                                            u.IdFacebook = dati["idFacebook"];
                                            u.IdGoogle = dati["idGoogle"];
                                            u.IdApple = dati["idApple"];
                                            u.Culture = dati["culture"];
                                            response.dati = u;
                                        }
                                    }
                                }
                            }
                        }
                    };
                }
            }
            catch (Exception)
            {
                // Any failure after the defaults were set ends as api login error with status
                // false.
                response.status = false;
                response.description = "api login error";
            }

            return response;
        }


        // EDIT PROFILE
        public static async Task<Message> EditProfileAsync(User user)
        {
            // DEFAULT FALSE
            Message response = new Message();
            // Same defaults and null handling as LoginAsync.
            response.status = false;
            response.description = "user null";

            if (user == null)
            {
                return response;
            }
            else
            {
                response.description = "";
            }

            // The whole User, token included, is serialized as the body.
            var con = new StringContent(js.Serialize(user), Encoding.UTF8, "application/json");

            try
            {
                // The token goes into the Authorization header as it is, with no scheme prefix
                // added here.
                using (var client = new HttpClient())
                {
                    // DATI INTESTAZIONE
                    client.DefaultRequestHeaders.Add("Authorization", user.Token);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.PostAsync(new Uri(editProfileUrl), con))
                    {

                        string result = await r.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(result))
                        {
                            JsonValue anyJson = JsonValue.Parse(result);
                            if (anyJson != null)
                            {
                                JsonValue res = anyJson["response"];
                                if (res != null)
                                {
                                    response.status = res["success"];
                                    response.description = res["message"];

                                    // On success, the server's copy of the user comes back in dati
                                    // and is mapped field for field like LoginAsync's.
                                    if (response.status)
                                    {
                                        if (res["dati"] != null)
                                        {
                                            JsonValue dati = res["dati"];
                                            User u = new User();
                                            u.UserId = dati["userId"];
                                            u.FirstName = dati["firstName"];
                                            u.LastName = dati["lastName"];
                                            u.Token = dati["token"];
                                            u.Email = dati["email"];
                                            u.Privacy = dati["privacy"];
                                            u.Profile = dati["idProfile"];
                                            u.Vehicle = dati["idVehicle"];
                                            u.LoginSocial = dati["loginSocial"];
                                            u.IdFacebook = dati["idFacebook"];
                                            u.IdGoogle = dati["idGoogle"];
                                            u.IdApple = dati["idApple"];
                                            u.Culture = dati["culture"];
                                            response.dati = u;
                                        }
                                    }
                                }
                            }
                        }
                    };
                }
            }
            catch (Exception)
            {
                // Any exception inside the try ends with status false and this fixed text.
                response.status = false;
                response.description = "api editprofile error";
            }

            return response;
        }


        // JOURNEY LIST
        public static async Task<JourneyList> JourneyList(User user)
        {
            // Failure is reported as null, unlike the Message methods. A reply with no response
            // object returns this JourneyList with journeys left unset.
            JourneyList journeys = new JourneyList();

            // A null user gives null, not an empty list, and no request is sent.
            if(user == null)
            {
                return null;
            }

            // Posts the serialized user to the userdata route, authorized with its token; the
            // journeys come back inside the reply's response object.
            var con = new StringContent(js.Serialize(user), Encoding.UTF8, "application/json");

            try
            {
                using (var client = new HttpClient())
                {
                    // DATI INTESTAZIONE
                    client.DefaultRequestHeaders.Add("Authorization", user.Token);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.PostAsync(new Uri(userDataUrl), con))
                    {

                        // There is no inner try here, so reading or parsing errors go to the outer
                        // catch and also give null.
                        string result = await r.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(result))
                        {
                            JsonValue anyJson = JsonValue.Parse(result);
                            if (anyJson != null)
                            {
                                JsonValue res = anyJson["response"];
                                if (res != null)
                                {
                                    // Created before the array check, so a present response with
                                    // no journeys yields an empty list rather than null.
                                    List<Journey> journeyItems = new List<Journey>();
                                    if (res["journeys"] != null && res["journeys"].Count > 0)
                                    {
                                        foreach(JsonValue app in res["journeys"])
                                        {
                                            Journey j = new Journey();
                                            j.id = app["id"];
                                            j.dateInserted = app["dateInserted"];
                                            j.andata = app["andata"];
                                            j.ritorno = app["ritorno"];
                                            j.direzione = app["direzione"];
                                            j.idClasse = app["idClasse"];
                                            j.idVehicle = app["idVehicle"];
                                            j.idProfilo = app["idProfilo"];
                                            journeyItems.Add(j);
                                        }
                                    }
                                    journeys.journeys = journeyItems;
                                }
                            }
                        }
                        // Returned for any non-exception path, including an empty body.
                        return journeys;
                    };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        // JOURNEY DETAIL
        public static async Task<Journey> JourneyDetailAsync(int id, string language)
        {
            // Same language choice as the other GET calls.
            string c = "en-US" ;
            if (!String.IsNullOrEmpty(language))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }

            // Filled from data after a GET on journeyUrl plus "/" and the id, e.g. id 7 requests
            // journeyUrl + "/7".
            Journey journey = new Journey();

            try
            {
                using (var client = new HttpClient())
                {

                    // IMPOSTO LINGUA
                    client.DefaultRequestHeaders.Add("Accept-Language", c);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.GetAsync(new Uri(journeyUrl + "/" + id.ToString())))
                    {
                        try
                        {
                            string result = await r.Content.ReadAsStringAsync();
                            System.Console.WriteLine("Detail Journey scaricata");

                            if (!string.IsNullOrEmpty(result))
                            {
                                JsonValue anyJson = JsonValue.Parse(result);
                                if (anyJson != null)
                                {
                                    JsonValue data = anyJson["data"];
                                    if (data != null)
                                    {
                                        journey.id = data["id"];
                                        // The price defaults to the text "0" and is rewritten
                                        // below with a comma as decimal separator.
                                        journey.prezzo = "0" ;
                                        var prezzo = (string)data["prezzo"];
                                        if (!string.IsNullOrEmpty(prezzo) )
                                        {
                                            // A value with a dot has every dot swapped for a
                                            // comma, e.g. "12.50" becomes "12,50".
                                            if(prezzo.Contains("."))
                                            {
                                                journey.prezzo = prezzo.Replace(".",",");
                                            }
                                            else if (prezzo.Length > 3)
                                            {
                                                // Without a dot, a value longer than three
                                                // characters gets a comma before its last two
                                                // characters, e.g. "1250" becomes "12,50"; otherwise
                                                // prezzo stays "0".
                                                journey.prezzo = prezzo.Insert(prezzo.Length - 2, ",");
                                            }
                                        }
                                        journey.direzione = data["direzione"];
                                        journey.andata = data["andata"];
                                        journey.ritorno = data["ritorno"];
                                        journey.idClasse = data["idClasse"];
                                        journey.idVehicle = data["idVehicle"];

                                        // fasce is an array of arrays of hour entries, and the
                                        // nesting is kept as a list of lists.
                                        var fasci = data["fasce"];
                                        if (fasci != null && fasci.Count > 0)
                                        {
                                            var fasce = new List<List<JourneyHour>>();
                                            foreach (JsonValue item in fasci)
                                            {
                                                // Null or empty inner arrays are dropped rather than
                                                // kept as empty lists, so outer positions can shift;
                                                // [[a],[],[b]] yields two groups.
                                                if (item != null && item.Count > 0)
                                                {
                                                    var fc = new List<JourneyHour>();
                                                    foreach (JsonValue it in item)
                                                    {
                                                        JourneyHour jh = new JourneyHour();
                                                        jh.anno = it["anno"];
                                                        jh.mese = it["mese"];
                                                        jh.nome = it["nome"];
                                                        jh.giorno = it["giorno"];
                                                        jh.fascia = it["fascia"];
                                                        jh.codice = it["codice"];
                                                        jh.note = it["note"];
                                                        fc.Add(jh);
                                                    }
                                                    fasce.Add(fc);
                                                }
                                            }
                                            journey.fasce = fasce;
                                        }


                                    }


                                }
                            }
                            return journey;
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        // PLAN JOURNEY
        public static async Task<Journey> PlanJourney(Journey journey, User user, string language)
        {
            // Same language choice; here the header is sent together with the token.
            string c = "en-US" ;
            if (!String.IsNullOrEmpty(language))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }

            // Both null checks come after the culture choice and return null without any request.
            if (journey == null)
            {
                return null;
            }

            if(user == null)
            {
                return null;
            }

            // The journey to price is the body; the user contributes only its token.
            var con = new StringContent(js.Serialize(journey), Encoding.UTF8, "application/json");

            try
            {
                using (var client = new HttpClient())
                {
                    // DATI INTESTAZIONE
                    client.DefaultRequestHeaders.Add("Authorization", user.Token);
                    // Both Authorization and Accept-Language are set, as in the delete and insert
                    // calls.
                    client.DefaultRequestHeaders.Add("Accept-Language", c);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.PostAsync(new Uri(planJourneyUrl), con))
                    {
                        try
                        {
                            // temporary refers to the same object as the journey argument, not a
                            // copy, so the caller's Journey receives prezzo and fasce and is also
                            // the object returned.
                            Journey temporary = journey;

                            string result = await r.Content.ReadAsStringAsync();
                            if (!string.IsNullOrEmpty(result))
                            {
                                JsonValue anyJson = JsonValue.Parse(result);
                                if (anyJson != null)
                                {
                                    JsonValue res = anyJson["response"];
                                    if (res != null)
                                    {
                                        // Reset to "0" only once a response object arrives;
                                        // otherwise the caller's earlier prezzo is left as it was.
                                        temporary.prezzo = "0";
                                        // The price text follows the same rules as
                                        // JourneyDetailAsync, but is read from response rather
                                        // than data.
                                        var prezzo = (string)res["prezzo"];
                                        if (!string.IsNullOrEmpty(prezzo))
                                        {
                                            if (prezzo.Contains("."))
                                            {
                                                temporary.prezzo = prezzo.Replace(".", ",");
                                            }
                                            else if (prezzo.Length > 3)
                                            {
                                                temporary.prezzo = prezzo.Insert(prezzo.Length - 2, ",");
                                            }
                                        }
                                        // Hour groups use the same nested mapping and drop null or
                                        // empty groups. When fasce is absent, the journey keeps
                                        // whatever fasce it had before.
                                        var fasci = res["fasce"];
                                        if (fasci != null && fasci.Count > 0)
                                        {
                                            var fasce = new List<List<JourneyHour>>();
                                            foreach (JsonValue item in fasci)
                                            {
                                                if (item != null && item.Count > 0)
                                                {
                                                    var fc = new List<JourneyHour>();
                                                    foreach (JsonValue it in item)
                                                    {
                                                        JourneyHour jh = new JourneyHour();
                                                        jh.anno = it["anno"];
                                                        jh.mese = it["mese"];
                                                        jh.nome = it["nome"];
                                                        jh.giorno = it["giorno"];
                                                        jh.fascia = it["fascia"];
                                                        jh.codice = it["codice"];
                                                        jh.note = it["note"];
                                                        fc.Add(jh);
                                                    }
                                                    fasce.Add(fc);
                                                }
                                            }
                                            temporary.fasce = fasce;
                                        }
                                    }
                                }
                            }

                            // Returned even when the body was empty, in which case it is the
                            // unchanged argument.
                            return temporary;
                        }
                        catch (Exception)
                        {
                            // Returning null here does not undo changes already written to the
                            // caller's journey, since it is the same object.
                            return null;
                        }
                    };
                }
            }
            catch (Exception)
            {
                return null;
            }

        }

        // DELETE JOURNEY
        public static async Task<Message> DeleteJourney(Journey journey, User user, string language)
        {
            // Same language choice as PlanJourney.
            string c = "en-US";
            if (!String.IsNullOrEmpty(language))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }

            // DEFAULT FALSE
            Message response = new Message();
            // The description records which check failed: "journey null" first, then "user null",
            // then empty once both are present.
            response.status = false;
            response.description = "journey null";

            if(journey == null)
            {
                return response;
            }

            response.description = "user null";
            if (user == null)
            {
                return response;
            }
            else
            {
                response.description = "";
            }

            // The journey is the body, so the server identifies what to delete from the serialized
            // fields.
            var con = new StringContent(js.Serialize(journey), Encoding.UTF8, "application/json");

            try
            {
                using (var client = new HttpClient())
                {
                    // DATI INSTESTAZIONE
                    client.DefaultRequestHeaders.Add("Accept-Language", c);
                    // Authorization is added after the language header; the order of these two
                    // headers does not matter.
                    client.DefaultRequestHeaders.Add("Authorization", user.Token);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.PostAsync(new Uri(deleteJourneyUrl), con))
                    {

                        string result = await r.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(result))
                        {
                            JsonValue anyJson = JsonValue.Parse(result);
                            if (anyJson != null)
                            {
                                JsonValue res = anyJson["response"];
                                if (res != null)
                                {
                                    // The reply has the same shape as in RegisterAsync: success
                                    // and message inside response.
                                    response.status = res["success"];
                                    response.description = res["message"];
                                }
                            }
                        }
                    };
                }
            }
            catch (Exception)
            {
                // Any exception inside the try ends with status false and this fixed text.
                response.status = false;
                response.description = "api delete journey error";
            }

            return response;
        }

        // INSERT JOURNEY
        public static async Task<Message> InsertJourney(Journey journey, User user, string language)
        {
            // Same language choice as DeleteJourney.
            string c = "en-US";
            if (!String.IsNullOrEmpty(language))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }

            // DEFAULT FALSE
            Message response = new Message();
            // Same validation and default order as DeleteJourney; only the route and the error
            // text differ.
            response.status = false;
            response.description = "journey null";

            if (journey == null)
            {
                return response;
            }

            response.description = "user null";
            if (user == null)
            {
                return response;
            }
            else
            {
                response.description = "";
            }


            var con = new StringContent(js.Serialize(journey), Encoding.UTF8, "application/json");

            try
            {
                using (var client = new HttpClient())
                {
                    // DATI INSTESTAZIONE
                    client.DefaultRequestHeaders.Add("Accept-Language", c);
                    client.DefaultRequestHeaders.Add("Authorization", user.Token);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.PostAsync(new Uri(insertJourneyUrl), con))
                    {

                        // The body is read whatever the status code; only response.success decides
                        // the returned status.
                        string result = await r.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(result))
                        {
                            JsonValue anyJson = JsonValue.Parse(result);
                            if (anyJson != null)
                            {
                                JsonValue res = anyJson["response"];
                                if (res != null)
                                {
                                    response.status = res["success"];
                                    response.description = res["message"];
                                }
                            }
                        }
                    };
                }
            }
            catch (Exception)
            {
                // Any exception inside the try ends with status false and this fixed text.
                response.status = false;
                response.description = "api insert journey error";
            }

            return response;
        }

        

        // WEATHER INFOS FROM POSITION
        public static async Task<Weather> WeatherAsync(float lat, float lon)
        {
            // degrees and dateDownloaded are set together, only when main.temp is present, so a
            // default dateDownloaded marks a reply without a temperature.
            Weather weather = new Weather();
            try
            {
                // No language header is sent. The coordinates are formatted with the invariant
                // culture so the decimal mark is a dot whatever the device culture: 45.5f gives
                // "45.5" rather than "45,5" under it-IT. The query also asks for metric units.
                using (var client = new HttpClient())
                {

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.GetAsync(new Uri(weatherDomain + "/data/2.5/weather?lat="+lat.ToString(System.Globalization.CultureInfo.InvariantCulture)+"&lon="+lon.ToString(System.Globalization.CultureInfo.InvariantCulture)+"&units=metric&appid=YOUR_OPENWEATHERMAP_APP_ID")))
                    {
                        try
                        {
                            string result = await r.Content.ReadAsStringAsync();
                            System.Console.WriteLine("Weather infos scaricate");

                            if (!string.IsNullOrEmpty(result))
                            {
                                JsonValue anyJson = JsonValue.Parse(result);
                                if (anyJson != null)
                                {
                                    // The temperature is read from the main object of the reply; a
                                    // reply without it returns an empty Weather, not null.
                                    JsonValue data = anyJson["main"];
                                    if (data != null && data["temp"] != null )
                                    {
                                        weather.degrees = data["temp"];
                                        // Stamped in UTC at parse time rather than taken from the
                                        // reply; DateTime.Now.ToUniversalTime gives the same
                                        // instant as DateTime.UtcNow.
                                        weather.dateDownloaded = DateTime.Now.ToUniversalTime();
                                    }                                    
                                }
                            }
                            // Returned whether or not a temperature was found.
                            return weather;
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        // CONTACT
        public static async Task<Message> ContactAsync(Contact user, string language)
        {
            // Same language choice as the account calls.
            string c = "en-US";
            if (!String.IsNullOrEmpty(language))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }

            // DEFAULT FALSE
            Message response = new Message();
            // The argument is a Contact despite its name; the null check and the defaults follow
            // the user-based calls.
            response.status = false;
            response.description = "user null";

            if (user == null)
            {
                return response;
            }
            else
            {
                response.description = "";
            }

            // The serialized Contact is the request body.
            var con = new StringContent(js.Serialize(user), Encoding.UTF8, "application/json");

            try
            {
                using (var client = new HttpClient())
                {

                    // IMPOSTO LINGUA
                    client.DefaultRequestHeaders.Add("Accept-Language", c);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.PostAsync(new Uri(contactsUrl), con))
                    {

                        string result = await r.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(result))
                        {
                            JsonValue anyJson = JsonValue.Parse(result);
                            if (anyJson != null)
                            {
                                // This route's success and message are read at the top level of
                                // the reply, not inside a response object as in the account calls.
                                response.status = anyJson["success"];
                                response.description = anyJson["message"];
                            }
                        }
                    };
                }
            }
            catch (Exception)
            {
                // Any exception inside the try ends with status false and this fixed text.
                response.status = false;
                response.description = "api contacts error";
            }

            return response;

        }


        // TRAFFIC
        public static async Task<Traffic> TrafficAsync(string year, string side, string month, string language)
        {
            // Same language choice as the other GET calls.
            string c = "en-US";
            if (!String.IsNullOrEmpty(language))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }

            // On success, infos holds one TrafficInfo per row of the reply; an empty body returns
            // this Traffic without infos.
            Traffic traffic = new Traffic();
            try
            {
                // The three filters become path segments after trafficUrl in the order year, side,
                // month, inserted as given.
                using (var client = new HttpClient())
                {
                    // IMPOSTO LINGUA
                    client.DefaultRequestHeaders.Add("Accept-Language", c);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.GetAsync(new Uri(trafficUrl + "/" +year+"/"+side+"/"+month)))
                    {
                        try
                        {
                            string result = await r.Content.ReadAsStringAsync();
                            System.Console.WriteLine("Info traffico scaricate");

                            if (!string.IsNullOrEmpty(result))
                            {
                                JsonValue anyJson = JsonValue.Parse(result);
                                if (anyJson != null)
                                {
                                    var datas = new List<Traffic.TrafficInfo>();
                                    // The reply is walked as a sequence of rows, each row a
                                    // positional list of values rather than an object with named
                                    // keys.
                                    foreach (var row in anyJson)
                                    {
                                        Traffic.TrafficInfo info = new Traffic.TrafficInfo();
                                        // Each row is turned back into JSON text and parsed again,
                                        // giving a standalone JsonValue to enumerate.
                                        var json = JsonValue.Parse(row.ToString());
                                        if(json != null)
                                        {
                                            // i is the position inside the row and decides which
                                            // field a value lands in.
                                            int i = 0;
                                            foreach(var sub in json)
                                            {                                            
                                                // A null value is skipped, but i still advances
                                                // below, so later values keep their positions.
                                                if (sub != null)
                                                {
                                                    // ToString yields the value's JSON text, so a string
                                                    // keeps its surrounding quotes, which the cases
                                                    // below strip: "\"abc\"" becomes abc. Replace
                                                    // removes every quote, including ones inside the
                                                    // text.
                                                    var di = sub.ToString();
                                                    if (!string.IsNullOrEmpty(di))
                                                    {
                                                        // Positions 0 to 6 map to year, month, day,
                                                        // dayString, hour, type and description. Positions
                                                        // from 7 on are ignored, and a row shorter than
                                                        // seven values leaves the remaining fields unset.
                                                        switch (i)
                                                        {
                                                            case 0:
                                                                info.year = di.Replace("\"", "");
                                                                break;
                                                            case 1:
                                                                info.month = di.Replace("\"", "");
                                                                break;
                                                            case 2:
                                                                info.day = di.Replace("\"", "");
                                                                break;
                                                            case 3:
                                                                info.dayString = di.Replace("\"", "");
                                                                break;
                                                            case 4:
                                                                info.hour = di.Replace("\"", "");
                                                                break;
                                                            case 5:
                                                                info.type = di.Replace("\"", "");
                                                                break;
                                                            case 6:
                                                                info.description = di.Replace("\"", "");
                                                                break;
                                                        }
                                                    }
                                                    
                                                }
                                                // Advances for every value, null or not, to keep the
                                                // positional mapping aligned.
                                                i += 1;
                                            }
                                        }
                                        // The TrafficInfo is added even if the reparsed row was
                                        // null, giving an entry with no fields set.
                                        datas.Add(info);
                                    }
                                    traffic.infos = datas;
                                    
                                }
                            }
                            return traffic;
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        // LOGIN: check iscritto a bip
        public static async Task<Ticket> TicketAsync(CheckTicket checkTicket, string language)
        {
            // Same language choice as the other calls.
            string c = "en-US";
            if (!String.IsNullOrEmpty(language))
            {
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "it-IT")
                {
                    c = "it-IT";
                }
                else if (System.Globalization.CultureInfo.CurrentCulture.Name == "fr-FR")
                {
                    c = "fr-FR";
                }
            }
            // null is the answer for a null argument, an unsuccessful check, a missing ticket
            // object, or a failed request.
            Ticket ticket = null;

            if (checkTicket == null)
            {
                return ticket;
            }

            var con = new StringContent(js.Serialize(checkTicket), Encoding.UTF8, "application/json");

            try
            {
                using (var client = new HttpClient())
                {

                    // IMPOSTO LINGUA
                    client.DefaultRequestHeaders.Add("Accept-Language", c);

                    // CHIAMATA API
                    using (HttpResponseMessage r = await client.PostAsync(new Uri(userTicketUrl), con))
                    {

                        string result = await r.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(result))
                        {
                            JsonValue anyJson = JsonValue.Parse(result);
                            if (anyJson != null)
                            {
                                JsonValue res = anyJson["response"];
                                // success is cast straight to bool. A null response skips the
                                // block, and a success value that fails the cast throws into the
                                // outer catch.
                                if (res != null && (bool) res["success"])
                                {
                                    JsonValue tick = res["ticket"];
                                    if (tick != null)
                                    {
                                        // The Ticket is created only after the success and ticket
                                        // checks, which is what lets null mean that no ticket data
                                        // was returned.
                                        ticket = new Ticket();
                                        ticket.Abbonamento = tick["abbonamento"];
                                        ticket.Status = tick["status"];
                                        ticket.TransitiDisponibili = tick["transitiDisponibili"];
                                        ticket.TipoTitolo = tick["tipoTitolo"];

                                        // Each validity date is parsed separately. If the text
                                        // does not match the exact pattern, for example because it
                                        // has fractional seconds or a time-zone suffix, the empty
                                        // catch leaves DateTime.MinValue.
                                        DateTime valoreFrom = DateTime.MinValue;
                                        try
                                        {
                                            // The pattern has no offset, so the parsed value has
                                            // DateTimeKind.Unspecified.
                                            valoreFrom = DateTime.ParseExact((string)tick["validoDal"], "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                        catch { };
                                        ticket.ValidoDal = valoreFrom;

                                        DateTime valoreAl = DateTime.MinValue;
                                        try
                                        {
                                            // The end of validity follows the same rules; MinValue
                                            // here means the date was missing or did not match.
                                            valoreAl = DateTime.ParseExact((string)tick["validoAl"], "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                        catch { };
                                        ticket.ValidoAl = valoreAl;

                                    }
                                }
                            }
                        }
                    };
                }
            }
            catch (Exception) {}

            // The empty catch above swallows request and parse failures, so callers see only a
            // Ticket or null.
            return ticket;
        }

        // REST API CALL FOR FACEBOOK PROFILE
        public static async Task<JsonValue> GetFacebookProfileAsync(string accessToken)
        {
            // Asks the Graph me endpoint for email, first_name and last_name, with the access
            // token passed in the query string.
            var requestUrl =
                graphDomain + "/v4.0/me?fields=email,first_name,last_name&access_token="
               + accessToken;
            // There is no try block here: network errors and non-success statuses, which
            // GetStringAsync raises as HttpRequestException, reach the caller.
            var httpClient = new System.Net.Http.HttpClient();
            var userJson = await httpClient.GetStringAsync(requestUrl);
            // Returns the parsed object itself, so callers read fields such as email or first_name
            // by key; malformed text makes Parse throw to the caller.
            var facebookProfile = JsonValue.Parse(userJson);
            return facebookProfile;
        }

    }
}
