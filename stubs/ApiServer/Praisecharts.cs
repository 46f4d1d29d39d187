// Backend stand-in: the PraiseCharts link of the app's backend. Connecting is a local page
// (/praisecharts/connect?user=CODE) that marks the account connected when opened; the catalogue is
// two items made from the seeded songs. PraiseCharts sells the charts and nothing has been bought
// here: every item is public (buy only) and a download is refused, unless a test's own call has put
// that account's purchase of the song in TestPurchases. A bought item's download is its song's MIDI.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using ObsaVia.DTO.Device;
using ObsaVia.DTO.Praisecharts;

namespace EvsaRix.ApiServer
{
    public static class Praisecharts
    {
        const int ItemBase = 5000;

        /// <summary>Purchases (account e-mail, song title); only a test adds to it.</summary>
        public static readonly List<(string Email, string Title)> TestPurchases = new List<(string Email, string Title)>();

        public static void Register(WebApplication app, Store store)
        {
            Api.On<ConnectPraisechartsRequest>((r, c) =>
            {
                c.User.PraisechartsConnectCode = Guid.NewGuid().ToString("N");
                return new ConnectPraisechartsResponse { Update_Success = true, Oauth_Url = $"{c.BaseUrl}/praisecharts/connect?user={c.User.PraisechartsConnectCode}" };
            });

            app.MapGet("/praisecharts/connect", (string user) =>
            {
                lock (store.Gate)
                {
                    var u = store.Users.FirstOrDefault(x => x.PraisechartsConnectCode != null && x.PraisechartsConnectCode == user);
                    if (u == null) return Results.Text("This PraiseCharts link is not valid.", "text/plain", statusCode: 404);
                    u.PraisechartsConnected = true;
                    u.PraisechartsConnectCode = null;
                    Console.WriteLine($"[praisecharts] {u.Email} connected");
                    return Results.Text("Your PraiseCharts account is connected. You can go back to the app.", "text/plain");
                }
            });

            Api.On<DisconnectPraisechartsRequest>((r, c) => { c.User.PraisechartsConnected = false; return new DisconnectPraisechartsResponse { Update_Success = true }; });

            Api.On<PraisechartsSongsRequest>((r, c) =>
            {
                var owner = string.IsNullOrEmpty(r.OwnerEmail) ? c.User : c.Store.UserByLogin(r.OwnerEmail);
                if (owner == null) return Api.Fail(new PraisechartsSongsResponse(), "No account with that e-mail");
                var catalogue = Catalogue(c);
                // No account shares its PraiseCharts songs here, so another owner's list stays empty.
                bool ownList = owner == c.User && owner.PraisechartsConnected;
                return new PraisechartsSongsResponse
                {
                    IsConnected = owner.PraisechartsConnected,
                    PraisechartsOwnedItems = ownList ? catalogue.Where(i => i.products.Any(p => p.permissions.can_download)).ToList() : new List<PraisechartsItem>(),
                    PraisechartsPublicItems = catalogue.Where(i => !i.products.Any(p => p.permissions.can_download)).ToList()
                };
            });

            Api.On<PraisechartsDownloadRequest>((r, c) =>
            {
                var idText = r.downloadUrl?.TrimEnd('/').Split('/').LastOrDefault();
                var item = Catalogue(c).FirstOrDefault(i => i.id.ToString() == idText);
                if (item == null) return Api.Fail(new SongInfoResponse(), "Unknown download");
                if (!c.User.PraisechartsConnected || !item.products.Any(p => p.permissions.can_download))
                    return Api.Fail(new SongInfoResponse(), "This song has not been bought on PraiseCharts");
                var song = c.Store.Songs.First(s => s.Id == item.id - ItemBase);
                return new SongInfoResponse { FileString = Convert.ToBase64String(song.Midi) };
            });

            Api.On<PraisechartsMeRequest>((r, c) =>
                c.User.PraisechartsConnected ? new PraisechartsMeResponse { credits = 0 } : Api.Fail(new PraisechartsMeResponse(), "PraiseCharts is not connected"));
            Api.On<PraisechartsSharedWithMeRequest>((r, c) => new PraisechartsSharedWithMeResponse { SharedWithMe = new PraisechartsShareDTO() });
            Api.On<PraisechartsSharingWithOthersRequest>((r, c) => new PraisechartsSharingWithOthersResponse { SharingWithOthers = new PraisechartsShareDTO() });
        }

        static List<PraisechartsItem> Catalogue(Call c) =>
            c.Store.Songs.Where(s => s.IsDefault).Select(s => new PraisechartsItem
            {
                id = ItemBase + s.Id,
                details = new PraisechartsDetails { title = s.Name, artists = new PraisechartsArtists { names = "EvsaRix Singers" } },
                products = new List<PraisechartsProduct>
                {
                    new PraisechartsProduct
                    {
                        sku = $"PC-{ItemBase + s.Id}",
                        permissions = new PraisechartsPermissions { can_download = Bought(c.User, s.Name) },
                        parts = new List<PraisechartsPart>
                        {
                            new PraisechartsPart
                            {
                                name = "EvsaRix (Choir)", sku = $"PC-{ItemBase + s.Id}-CH",
                                keys = new List<PraisechartsKey> { new PraisechartsKey { key_name = "C", links = new PraisechartsLinks { download = $"{c.BaseUrl}/praisecharts/download/{ItemBase + s.Id}" } } }
                            }
                        }
                    }
                }
            }).ToList();

        static bool Bought(User user, string title)
        {
            lock (TestPurchases)
            {
                return user != null && TestPurchases.Contains((user.Email, title));
            }
        }
    }
}
