using System;
using System.Net;
using BunnyIntermediateRuntime.Storage;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JalvoLor.Utils.Youtube
{
    public class YoutubeMetadataLoader
    {
        // događaji

        // pogodi URL, izbaci varijablu YoutubeEventArgs sa svim potrebnim mi podacima
        public event EventHandler<YoutubeEventArgs> DataLoadedSuccess;
        public event EventHandler DataLoadedFailure;

        public void GetYoutubeChannelMetadata(Uri URL)
        {
            WebClient wc = new WebClient(); // novi klijent
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
            wc.DownloadStringAsync(URL); // spremi string
        }

        private void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null) // ako nema greške
            {
                bool parsed = false;
                try // provjeri se radi
                {
                    // deserijalizacija teksta u metapodatke o videu
                    JObject objects = (JObject)JsonConvert.DeserializeObject(e.Result);

                    JToken entry = objects["feed"]["entry"]; // deserijalizacija na mjesto koje ukazuje na identifikaciju entry-a

                    List<YoutubeVideoMetadata> data = new List<YoutubeVideoMetadata>(objects["feed"]["entry"].Count()); // stvori novu listu koja može prihvatiti sve elemente

                    for (int i = 0; i < objects["feed"]["entry"].Count(); i++) // za svaki ID video metapodatka
                    {
                        YoutubeVideoMetadata metadata = new YoutubeVideoMetadata(); // novi objekat za trenutni ID

                        // video ID
                        metadata.VideoID = entry[i]["media$group"]["media$player"][0]["url"].ToString(); // Podaj metapodatak
                        metadata.VideoID = metadata.VideoID.Substring(metadata.VideoID.IndexOf("v=") + 2); // Obriši prefiks do v=
                        if (metadata.VideoID.Contains("&feature"))
                            metadata.VideoID = metadata.VideoID.Substring(0, metadata.VideoID.IndexOf("&feature")); // Obriši sufiks od &feature

                        // datum postavljanja videa
                        metadata.PublishingDate = entry[i]["published"]["$t"].ToString(); // videov atribut “publishing date” postavi na čisti podatak

                        // naslov videa
                        metadata.Title = entry[i]["title"]["$t"].ToString();

                        // bliži opis videa
                        metadata.Description = entry[i]["content"]["$t"].ToString();
                  
                        // link do thumbnail videa
                        metadata.ThumbnailURL = entry[i]["media$group"]["media$thumbnail"][0]["url"].ToString();

                        // trajanje videa (vrijeme iz thumbnail podatka)
                        metadata.Duration = entry[i]["media$group"]["media$thumbnail"][0]["time"].ToString();

                        // link do videa
                        metadata.VideoURL = entry[i]["media$group"]["media$player"][0]["url"].ToString();

                        // dodaj metapodatak u listu
                        data.Add(metadata);

                    }

                    parsed = true;
                    // ako se iko prijavio kao poslušalac
                    if (DataLoadedSuccess != null) // sigurnosti radi
                    {
                        DataLoadedSuccess(this, new YoutubeEventArgs(data)); // pozovi fju
                    }
                }
                catch when (!parsed)
                {
                    // ako se iko prijavio kao poslušalac
                    if (DataLoadedFailure != null) // sigurnosti radi
                    {
                        DataLoadedFailure(this, EventArgs.Empty); // pozovi objekat
                    }
                }
            }
            else
            {
                if ((e.Error != null) || (e.Cancelled)) // ako je došlo do greške
                {
                    // ako se iko prijavio kao poslušalac
                    if (DataLoadedFailure != null) // sigurnosti radi
                    {
                        DataLoadedFailure(this, EventArgs.Empty); // pozovi funkciju
                    }
                }
            }
        }
    }
}
