// Stand-in for the learning-management server: DocumentsLibrary, News, NotificationApp, PublishVideo and QRCode controllers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace StandInServer
{
    public static class LibraryApi
    {
        public static void Register(Dispatcher d)
        {
            // ---- DocumentsLibrary ----
            d.Get("DocumentsLibrary/GetListDocumentLibrary", c =>
            {
                IEnumerable<DocumentRec> docs = c.S.Data.Library.Documents;
                int documentId = c.Int("documentId") ?? 0;
                if (documentId > 0) docs = docs.Where(x => x.Id == documentId);
                var cats = Ids(c.Str("categoriesid"));
                if (cats.Count > 0) docs = docs.Where(x => InCategories(c.S, x.CategoryId, cats));
                var tags = Words(c.Str("tags"));
                if (tags.Count > 0) docs = docs.Where(x => x.Tags.Any(t => tags.Contains(t, StringComparer.OrdinalIgnoreCase)));
                docs = docs.Where(x => Store.Matches(c.Str("textSearch"), x.Title, x.Keywords, x.Description, x.Author));
                docs = (c.Str("sortField") ?? "") switch
                {
                    "SortByName" => docs.OrderBy(x => x.Title, Store.TextOrder),
                    "SortByDocumentType" => docs.OrderBy(x => x.Type).ThenBy(x => x.Title),
                    _ => docs.OrderByDescending(x => c.S.D(x.PublishDate)).ThenBy(x => x.Title)
                };
                return Reply.List(c.Page(docs, "pageIndex", "pageCount").Select(x => DocumentJson(c, x)));
            });
            d.Get("DocumentsLibrary/IsDocumentMobile", c => { var x = c.S.Document(c.Int("documentId") ?? 0); return x == null ? Reply.NotFound() : Reply.Bool(x.Mobile); });
            d.Get("DocumentsLibrary/ValidateExecutionBroadcastApp", c =>
            {
                int id = c.Int("mediaServerId") ?? 0;
                return Reply.Bool(c.S.Data.Library.Documents.Any(x => x.Type == "broadcast" && x.MediaServerId == id && x.BroadcastRunning));
            });
            d.Get("DocumentsLibrary/SaveHit", c =>
            {
                var x = c.S.Document(c.Int("documentId") ?? 0);
                if (x == null) return Reply.NotFound();
                double p = Math.Clamp(c.Dbl("percentage") ?? 0, 0, 100);
                c.User.DocumentHits[x.Id] = Math.Max(p, c.User.DocumentHits.TryGetValue(x.Id, out var old) ? old : 0);
                return Reply.Bool(true);
            });
            d.Get("DocumentsLibrary/LibraryCategoryPage", c => Reply.Bool(c.User.Rec.LibraryCategoryPage));
            d.Get("DocumentsLibrary/GetCategoryDocument", c =>
            {
                var lib = c.S.Data.Library;
                int? categoryId = c.Int("categoryId");
                string search = c.Str("textSearch");
                var tags = Words(c.Str("tags"));
                bool searching = !string.IsNullOrWhiteSpace(search);
                var cats = lib.Categories.Where(x => searching ? Store.Matches(search, x.Name) && (categoryId == null || InCategories(c.S, x.Id, new List<int> { categoryId.Value }))
                                                                 : x.ParentId == categoryId);
                var docs = lib.Documents.Where(x => searching ? Store.Matches(search, x.Title, x.Keywords, x.Description) && (categoryId == null || InCategories(c.S, x.CategoryId, new List<int> { categoryId.Value }))
                                                              : categoryId.HasValue && x.CategoryId == categoryId);
                if (tags.Count > 0) docs = docs.Where(x => x.Tags.Any(t => tags.Contains(t, StringComparer.OrdinalIgnoreCase)));
                var catJson = cats.OrderBy(x => x.Name).Select(x => new { CategoryId = x.Id, Name = x.Name, ShowIcon = x.ShowIcon, UrlImage = x.Image == null ? null : $"{c.InstPrefix}/{x.Image}" }).ToList();
                var docJson = docs.OrderBy(x => x.Title).Select(x => DocumentJson(c, x)).ToList();
                if (catJson.Count == 0 && docJson.Count == 0) return Reply.NotFound();
                return Reply.Dc(new { ListCategoryLibrary = catJson, ListDocumentLibrary = docJson });
            });
            d.Get("DocumentsLibrary/GetDocumentById", c => { var x = c.S.Document(c.Int("documentId") ?? 0); return x == null ? Reply.NotFound() : Reply.Dc(DocumentJson(c, x)); });

            // ---- News ----
            d.Get("News/GetListNews", c =>
            {
                var items = c.S.Data.News.Where(n => Store.Matches(c.Str("searchText"), n.Title, n.Category, n.Author)).OrderByDescending(n => c.S.D(n.PublishDate));
                return Reply.List(c.Page(items, "pageNumber", "rowsPage").Select(n => NewsJson(c, n)));
            });
            d.Get("News/GetNews", c => { var n = c.S.Data.News.FirstOrDefault(x => x.Id == (c.Int("newsArticleId") ?? 0)); return n == null ? Reply.NotFound() : Reply.Dc(NewsJson(c, n)); });
            d.Get("News/GetNewsLink", c =>
            {
                var code = (c.Str("code") ?? "").Trim().TrimStart('?');
                var l = c.S.Data.NewsLinks.FirstOrDefault(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
                return l == null ? Reply.NotFound() : Reply.Dc(new { ID = l.Id, Type = l.Type });
            });

            // ---- NotificationApp ----
            d.Get("NotificationApp/GetListNotificationApp", c =>
            {
                var items = NotificationsOf(c.S, c.User).Where(n => Store.Matches(c.Str("textSearch"), n.Subject, n.Sender, n.Content)).OrderByDescending(n => c.S.D(n.PostDate)).ToList();
                int index = 0;
                var json = items.Select(n => new
                {
                    index = ++index, id = n.Id, postDate = Store.F(c.S.D(n.PostDate)), senderName = n.Sender, subject = n.Subject, content = n.Content,
                    isClicked = c.User.ClickedNotifications.Contains(n.Id)
                });
                return Reply.List(c.Page(json, "pageIndex", "pageCount"));
            });
            d.Post("NotificationApp/NotificationAppSetClicked", c =>
            {
                int id = int.TryParse(c.BodyStr("notificationId"), out var i) ? i : 0;
                if (!NotificationsOf(c.S, c.User).Any(n => n.Id == id)) return Reply.NotFound();
                c.User.ClickedNotifications.Add(id);
                return Reply.Bool(true);
            });

            // ---- PublishVideo ----
            d.Post("PublishVideo/PublishVideoReceive", Receive);
            d.Post("PublishVideo/VideoReceive", Receive);
            d.Get("PublishVideo/PublishVideoConfirm", Confirm);
            d.Get("PublishVideo/VideoConfirm", Confirm);
            d.Get("PublishVideo/UserPublishVideo", c => Reply.Bool(c.User.Rec.CanPublishVideo));
            d.Get("PublishVideo/GetVideoDetail", c =>
            {
                var x = c.S.Document(c.Int("documentId") ?? 0);
                if (x?.Video == null) return Reply.NotFound();
                return Reply.Dc(new
                {
                    documentID = x.Id, mediaServerId = x.MediaServerId, documentTitle = x.Title, mediaTime = x.Video.MediaTime,
                    thumbnailUrl = x.Video.Thumbnail == null ? null : $"{c.Base}/{x.Video.Thumbnail}", rating = x.Video.Rating
                });
            });

            // ---- QRCode ----
            d.Get("QRCode/GetQRCode", c =>
            {
                var code = (c.Str("code") ?? "").Trim();
                var q = c.S.Data.QrCodes.FirstOrDefault(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
                if (q == null) return Reply.Dc(new { type = "-1", content = "", readSuccess = false, failMessage = "QR Code não reconhecido." });
                bool ok = q.Type > 0;
                return Reply.Dc(new { type = q.Type.ToString(CultureInfo.InvariantCulture), content = q.Content ?? "", readSuccess = ok, failMessage = ok ? "" : (q.FailMessage ?? "QR Code inválido.") });
            });
        }

        static List<int> Ids(string s) => (s ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.TryParse(x.Trim(), out var i) ? i : -1).Where(i => i > 0).ToList();
        static List<string> Words(string s) => (s ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0).ToList();

        /// <summary>True when the category or one of its ancestors is in the list.</summary>
        static bool InCategories(Store s, int categoryId, List<int> ids)
        {
            int? cur = categoryId;
            for (int guard = 0; cur.HasValue && guard < 20; guard++)
            {
                if (ids.Contains(cur.Value)) return true;
                cur = s.Data.Library.Categories.FirstOrDefault(x => x.Id == cur)?.ParentId;
            }
            return false;
        }

        public static string DocumentUrl(DocumentRec x) => $"Web/Cds/Library/DocumentViewer.aspx?id={x.Id}";

        public static object DocumentJson(Ctx c, DocumentRec x)
        {
            var lib = c.S.Data.Library;
            var cat = lib.Categories.FirstOrDefault(k => k.Id == x.CategoryId);
            c.User.DocumentHits.TryGetValue(x.Id, out var pct);
            return new
            {
                libraryId = x.LibraryId, libraryDescription = lib.Libraries.FirstOrDefault(l => l.Id == x.LibraryId)?.Description ?? "",
                categoryId = x.CategoryId, categoryParentId = cat?.ParentId, categoryDescription = cat?.Name ?? "",
                documentID = x.Id, title = x.Title, keywords = x.Keywords ?? "", documentDescription = x.Description ?? "", type = x.Type, docExt = x.Ext ?? "",
                author = x.Author ?? "", mediaTitle = x.MediaTitle ?? "", compatible = true, mediaServerId = x.MediaServerId, publishDate = Store.F(c.S.D(x.PublishDate)),
                libraryItemRead = c.S.DocumentRead(c.User, x.Id), libraryItemReadPercentage = pct,
                iconURL = $"{c.InstPrefix}/Web/Cds/Images/tipo_{x.Type}.png", url = DocumentUrl(x)
            };
        }

        static object NewsJson(Ctx c, NewsRec n) => new
        {
            NewsArticleId = n.Id, Category = n.Category, Title = n.Title, AuthorName = n.Author, PublishDate = Store.F(c.S.D(n.PublishDate)), Rating = n.Rating,
            Hits = c.S.NewsHits.TryGetValue(n.Id, out var h) ? h : n.Hits, Comments = n.Comments, CoverImageUrl = n.Cover == null ? null : $"{c.Base}/{n.Cover}"
        };

        /// <summary>Notifications addressed to everybody or to this user.</summary>
        public static IEnumerable<NotificationRec> NotificationsOf(Store s, UserState u) =>
            s.Data.Notifications.Where(n => string.IsNullOrEmpty(n.Login) || string.Equals(n.Login, u.Rec.Login, StringComparison.OrdinalIgnoreCase));

        /// <summary>One chunk of a multipart upload: the first (IsChunck=False) opens a new file, the next ones append to fileGuid.</summary>
        static Reply Receive(Ctx c)
        {
            var file = c.Files.FirstOrDefault(f => f.Name == "file");
            if (file.Bytes == null || file.Bytes.Length == 0) return Reply.Dc(new { success = false, fileGuid = "", errorMessage = "Nenhum arquivo recebido." });
            bool chunk = c.Bool("IsChunck") ?? false;
            var guid = c.Str("fileGuid");
            Upload up;
            if (!chunk || string.IsNullOrEmpty(guid))
            {
                up = new Upload { Guid = Guid.NewGuid().ToString(), UserId = c.User.Id, FileName = file.FileName };
                c.S.Uploads[up.Guid] = up;
            }
            else if (!c.S.Uploads.TryGetValue(guid, out up) || up.UserId != c.User.Id || up.Confirmed)
                return Reply.Dc(new { success = false, fileGuid = guid, errorMessage = "Envio não encontrado. Reinicie o envio do vídeo." });
            up.Bytes.Write(file.Bytes, 0, file.Bytes.Length);
            up.Chunks++;
            return Reply.Dc(new { success = true, fileGuid = up.Guid, errorMessage = "" });
        }

        static Reply Confirm(Ctx c)
        {
            var guid = c.Str("fileGuid") ?? "";
            if (!c.S.Uploads.TryGetValue(guid, out var up) || up.UserId != c.User.Id || up.Confirmed || up.Bytes.Length == 0) return Reply.Bool(false);
            var title = (c.Str("title") ?? "").Trim();
            if (title.Length == 0) return Reply.Bool(false);
            up.Title = title; up.Description = c.Str("description"); up.Keywords = c.Str("keywords"); up.Confirmed = true;
            return Reply.Bool(true);
        }
    }
}
