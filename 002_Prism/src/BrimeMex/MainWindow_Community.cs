/*
 * Builds the community screen in code. It draws either a page of post summaries or one post with
 * its comments and a reply box, and both go into communityItems. Buttons for navigation and paging
 * change the shared fields communityPage, communityPostId, communityCommentPage and
 * communityListOffset, then await LoadCommunity inside RunCommunity. Reply drafts are kept per
 * post in communityReplyDrafts, so they outlast each rebuild. communityReplyInput is cleared on
 * every render and is set again only when a reply box is actually shown.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeMex;

public partial class MainWindow
{
    /// <summary>
    /// Rebuilds the list view from scratch on every call. It shows either one empty-state card, or
    /// one card of clickable rows followed by a pager when there is more than one page.
    /// </summary>
    void RenderCommunityList(CommunityPosts result)
    {
        // The list view has no reply box, so nothing may keep pointing at a TextBox from an
        // earlier detail view.
        communityReplyInput = null;
        communityItems.Children.Clear();
        // Every list render starts at the top. The back action in the detail view restores its
        // saved offset only after this reset has happened.
        communityScroll.ScrollToTop();
        UpdateCommunityAccount();
        communitySearchBar.Visibility = Visibility.Visible;
        communityFeedHeading.Text = CommunitySection;
        communityFeedSummary.Text = $"{result.Total} 篇帖子 · 最新发布 · 置顶优先";
        // The empty-state text depends on the context. A non-blank search gives "not found" and a
        // clear-search button. Otherwise communityMine gives a first-post prompt, and anything
        // else gives the welcome text. All three checks trim the search text, so a search of only
        // spaces counts as no search.
        if (result.Items.Count == 0)
        {
            var empty = new StackPanel { Margin = new Thickness(6, 32, 6, 32) };
            var emptyIcon = CommunityText("\uE8F2", 28, "Accent");
            emptyIcon.FontFamily = new FontFamily("Segoe Fluent Icons");
            emptyIcon.Margin = new Thickness(0, 0, 0, 20);
            empty.Children.Add(emptyIcon);
            empty.Children.Add(CommunityText(communitySearch.Text.Trim().Length > 0 ? "没有找到相关帖子"
                : communityMine ? "从你的第一篇帖子开始" : "欢迎来到棱镜社区", 20, "Ink"));
            var emptyHint = CommunityText(communitySearch.Text.Trim().Length > 0
                    ? "换一个关键词，或清空搜索查看这个分区的全部内容。"
                    : "分享一次灯光搭配，交流一个使用技巧，或把遇到的问题写下来。", 13, "Muted");
            emptyHint.Margin = new Thickness(0, 10, 0, 20);
            empty.Children.Add(emptyHint);
            var action = communitySearch.Text.Trim().Length > 0
                ? CommunityButton("清空搜索", () =>
                {
                    communitySearch.Clear();
                    SearchCommunity();
                })
                : CommunityButton("写第一篇帖子", () => ShowCommunityComposer(), true);
            action.HorizontalAlignment = HorizontalAlignment.Left;
            empty.Children.Add(action);
            communityItems.Children.Add(CommunityCard(empty));
            // Returning here skips both the list card and the pager.
            return;
        }

        var panel = new StackPanel();
        var listCard = CommunityCard(panel);
        // Zero padding with clipping lets each row button reach the card's edges while its content
        // stays inside the card's bounds.
        listCard.Padding = new Thickness(0);
        listCard.ClipToBounds = true;
        communityItems.Children.Add(listCard);
        foreach (var item in result.Items)
        {
            // A divider goes only between rows, so the first row has none above it.
            if (panel.Children.Count > 0) panel.Children.Add(CommunityDivider());
            var row = new Grid();
            // A fixed 48-pixel first column holds the 36-pixel avatar. The second column takes the
            // remaining width.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.Children.Add(CommunityAvatar(item.Author, false, 36));
            var text = new StackPanel();
            Grid.SetColumn(text, 1); row.Children.Add(text);
            var meta = new DockPanel();
            // The time is docked right and added first. The author name is the last child, so it
            // fills the space left over and is cut with an ellipsis instead of wrapping.
            var time = CommunityText(CommunityTime(item.CreatedUtc), 12, "Muted"); DockPanel.SetDock(time, Dock.Right); meta.Children.Add(time);
            var authorName = CommunityText(item.Author, 13, "Ink");
            authorName.TextWrapping = TextWrapping.NoWrap;
            authorName.TextTrimming = TextTrimming.CharacterEllipsis;
            authorName.Margin = new Thickness(0, 0, 10, 0);
            meta.Children.Add(authorName);
            text.Children.Add(meta);
            var title = CommunityText(item.Title, 17, "Ink");
            title.FontWeight = FontWeights.SemiBold;
            title.Margin = new Thickness(0, 8, 0, 7);
            title.MaxHeight = 60;
            title.TextTrimming = TextTrimming.CharacterEllipsis;
            text.Children.Add(title);
            // Line breaks become spaces so the excerpt flows as one paragraph inside its 46-pixel
            // height limit.
            var excerpt = CommunityText(item.Excerpt.Replace("\r", " ").Replace("\n", " "), 13, "Muted");
            excerpt.MaxHeight = 46;
            excerpt.TextTrimming = TextTrimming.CharacterEllipsis;
            excerpt.Margin = new Thickness(0, 0, 0, 14);
            text.Children.Add(excerpt);
            var foot = new DockPanel();
            var count = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10, 0, 0, 4) };
            var icon = CommunityText("\uE8F2", 13, "Muted");
            icon.FontFamily = new FontFamily("Segoe Fluent Icons");
            icon.Margin = new Thickness(0, 0, 5, 0);
            count.Children.Add(icon);
            count.Children.Add(CommunityText($"{item.Replies}", 12, "Muted"));
            count.ToolTip = $"{item.Replies} 条公开回复";
            DockPanel.SetDock(count, Dock.Right);
            foot.Children.Add(count);
            var segments = new WrapPanel();
            if (item.Pinned) segments.Children.Add(CommunityBadge("置顶", true));
            segments.Children.Add(CommunityBadge(CommunityLabel(item.Category), false));
            // A post that is not published shows its state. A published post shows its status only
            // in the feedback category when that status is not "open". A published feedback post
            // with status "open" therefore gets no status badge here.
            if (item.State != "published") segments.Children.Add(CommunityBadge(CommunityLabel(item.State), true));
            else if (item.Category == "feedback" && item.Status != "open")
                segments.Children.Add(CommunityBadge(CommunityLabel(item.Status), true));
            if (item.OfficialReplied) segments.Children.Add(CommunityBadge("官方已回复", true));
            if (item.Locked) segments.Children.Add(CommunityBadge("已锁帖", false));
            foot.Children.Add(segments);
            text.Children.Add(foot);
            // The title passed here is replaced by the row grid below. The automation name is set
            // afterwards so screen readers still hear the title, author and reply count.
            var button = CommunityButton(item.Title, () => OpenCommunityPost(item.Id));
            button.Style = (Style)FindResource("CommunityTopic");
            button.Margin = new Thickness(0);
            button.Content = row;
            AutomationProperties.SetName(button, $"{item.Title}，{item.Author}，{item.Replies} 条回复");
            panel.Children.Add(button);
        }

        // The pager appears only when there is more than one page of 20. The page count rounds up:
        // with Total 41, (41 + 19) / 20 gives 3 pages.
        if (result.Total > 20)
        {
            var pager = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center };
            var previous = CommunityButton("上一页", () => RunCommunity(async () =>
            {
                // The page field changes before LoadCommunity is awaited.
                communityPage--;
                await LoadCommunity();
            }));
            previous.IsEnabled = communityPage > 1;
            pager.Children.Add(previous);
            var label = CommunityText($"{communityPage} / {Math.Max(1, (result.Total + 19) / 20)}", 12, "Muted");
            label.Margin = new Thickness(8, 0, 16, 8);
            pager.Children.Add(label);
            var next = CommunityButton("下一页", () => RunCommunity(async () =>
            {
                communityPage++;
                await LoadCommunity();
            }));
            // Next stays enabled while earlier pages have not covered the total. With Total 41,
            // page 2 gives 40 < 41, so it is enabled. Page 3 gives 60, so it is disabled.
            next.IsEnabled = communityPage * 20 < result.Total;
            pager.Children.Add(next);
            communityItems.Children.Add(pager);
        }
    }

    /// <summary>
    /// Opens a post at its first comment page. The scroll reset comes after the awaited load, so
    /// the newly built detail view starts at the top.
    /// </summary>
    void OpenCommunityPost(Guid id) => RunCommunity(async () =>
    {
        // Remember where the reader came from only when moving from the list
        // into a post. Reading, replying or changing pages keeps this original
        // list position instead of treating the current scroll point as a new one.
        communityListOffset = communityScroll.VerticalOffset;
        communityPostId = id;
        communityCommentPage = 1;
        await LoadCommunity();
        communityScroll.ScrollToTop();
    });

    /// <summary>
    /// Rebuilds the detail view as three cards: the post with its actions, the paged comments, and
    /// the reply area. The back button sits above all three.
    /// </summary>
    void RenderCommunityPost(CommunityPost post)
    {
        // A rebuilt detail view no longer owns the TextBox instance captured by a
        // previously rendered one. Clear the stale global so a comment refresh
        // or failed submit cannot overwrite another post with this post's text.
        communityReplyInput = null;
        communityItems.Children.Clear();
        // Search applies only to the list. The list render makes the bar visible again.
        communitySearchBar.Visibility = Visibility.Collapsed;
        communityFeedHeading.Text = "帖子详情";
        communityFeedSummary.Text = CommunityLabel(post.Category);
        // Keep the return action above the detail card, where list navigation
        // also lives, so it remains visible when a long thread scrolls upward.
        var back = CommunityButton("返回" + CommunitySection, () => RunCommunity(async () =>
        {
            communityPostId = null;
            await LoadCommunity();
            // Runs after the list has been rebuilt and scrolled to the top, and returns to the
            // offset saved when the post was opened.
            communityScroll.ScrollToVerticalOffset(communityListOffset);
        }));
        ControlChrome.SetGlyph(back, "\uE72B");
        back.HorizontalAlignment = HorizontalAlignment.Left;
        back.Padding = new Thickness(0, 4, 8, 4);
        back.MinHeight = 30;
        communityItems.Children.Add(back);
        var panel = new StackPanel();
        var tags = new WrapPanel();
        if (post.Pinned) tags.Children.Add(CommunityBadge("置顶", true));
        tags.Children.Add(CommunityBadge(CommunityLabel(post.Category), false));
        // Unlike the list row, a published feedback post always shows its status badge here,
        // including "open". A post that is not published shows its state instead.
        if (post.State != "published" || post.Category == "feedback")
            tags.Children.Add(CommunityBadge(CommunityLabel(post.State == "published" ? post.Status : post.State), true));
        if (post.Locked) tags.Children.Add(CommunityBadge("已锁帖", false));
        panel.Children.Add(tags);
        var title = CommunityText(post.Title, 23, "Ink");
        title.FontWeight = FontWeights.SemiBold;
        title.Margin = new Thickness(0, 10, 0, 18);
        panel.Children.Add(title);
        var author = new Grid();
        author.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(46) });
        author.ColumnDefinitions.Add(new ColumnDefinition());
        author.Children.Add(CommunityAvatar(post.Author, false, 36));
        var authorText = new StackPanel();
        authorText.Children.Add(CommunityText(post.Author, 13, "Ink"));
        // The time is shown in local time. The app version is appended only when it is not empty.
        authorText.Children.Add(CommunityText(post.CreatedUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm") + (post.AppVersion.Length > 0 ? " · PRISM " + post.AppVersion : ""), 11, "Muted"));
        Grid.SetColumn(authorText, 1);
        author.Children.Add(authorText);
        panel.Children.Add(author);
        var body = CommunityText(post.Body, 15, "Ink");
        body.Margin = new Thickness(0, 24, 0, 24);
        panel.Children.Add(body);
        if (post.ModeratorNote.Length > 0)
        {
            var note = CommunityText("审核说明：" + post.ModeratorNote, 12, "Warn");
            note.Margin = new Thickness(0, 0, 0, 14);
            panel.Children.Add(note);
        }

        panel.Children.Add(CommunityDivider());
        var actions = new WrapPanel { Margin = new Thickness(0, 8, 0, -8) };
        // Edit needs ownership and an unlocked post. Delete needs only ownership. Report appears
        // only on published posts.
        if (post.Own && !post.Locked) actions.Children.Add(CommunityButton("编辑帖子", () => ShowCommunityComposer(post)));
        if (post.Own) actions.Children.Add(CommunityButton("删除", () => ShowCommunityDelete(post)));
        if (post.State == "published") actions.Children.Add(CommunityButton("举报", () => ShowCommunityReport(post.Id)));
        panel.Children.Add(actions);
        communityItems.Children.Add(CommunityCard(panel));

        var commentList = new StackPanel();
        var replyTitle = CommunityText($"全部回复   {post.CommentTotal}", 16, "Ink");
        replyTitle.FontWeight = FontWeights.SemiBold;
        replyTitle.Margin = new Thickness(0, 0, 0, 16);
        commentList.Children.Add(replyTitle);
        // The box starts from any saved draft for this post, so text survives re-renders, paging
        // and leaving the post. Input is capped at 4000 characters.
        var replyInput = new TextBox
        {
            Style = (Style)FindResource("CommunityInput"), AcceptsReturn = true, TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MinHeight = 108, MaxHeight = 220, MaxLength = 4000,
            Margin = new Thickness(0, 12, 0, 12),
            Text = communityReplyDrafts.GetValueOrDefault(post.Id, "")
        };
        // Keeps the draft dictionary in step with the box. Emptying the box removes the entry, so
        // no empty drafts are stored.
        replyInput.TextChanged += (_, _) =>
        {
            if (replyInput.Text.Length == 0) communityReplyDrafts.Remove(post.Id);
            else communityReplyDrafts[post.Id] = replyInput.Text;
        };
        AutomationProperties.SetName(replyInput, "评论内容");
        if (post.Comments.Count == 0)
        {
            var noReplies = CommunityText("还没有回复，来聊聊你的看法。", 13, "Muted");
            noReplies.Margin = new Thickness(0, 12, 0, 24);
            commentList.Children.Add(noReplies);
        }
        // Numbering continues across comment pages of 50. On page 3 it starts at 100, so the first
        // comment shown is #101.
        var ordinal = (communityCommentPage - 1) * 50;
        foreach (var comment in post.Comments)
        {
            ordinal++;
            // The divider comes before every comment, including the first, which separates it from
            // the heading or empty notice.
            commentList.Children.Add(CommunityDivider());
            var row = new Grid { Margin = new Thickness(0, 18, 0, 12) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(46) });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.Children.Add(CommunityAvatar(comment.DisplayName, comment.Official, 32));
            var text = new StackPanel();
            Grid.SetColumn(text, 1);
            row.Children.Add(text);
            var meta = new DockPanel();
            var number = CommunityText($"#{ordinal}", 11, "Muted");
            DockPanel.SetDock(number, Dock.Right);
            meta.Children.Add(number);
            var names = new WrapPanel();
            var name = CommunityText(comment.DisplayName, 13, "Ink"); name.Margin = new Thickness(0, 0, 8, 4); name.FontWeight = FontWeights.SemiBold;
            names.Children.Add(name);
            if (comment.Official) names.Children.Add(CommunityBadge("官方", true));
            if (comment.State != "published") names.Children.Add(CommunityBadge(CommunityLabel(comment.State), false));
            meta.Children.Add(names);
            text.Children.Add(meta);
            var message = CommunityText(comment.Body, 14, "Ink");
            message.Margin = new Thickness(0, 6, 0, 8);
            text.Children.Add(message);
            var commentActions = new WrapPanel();
            var time = CommunityText(CommunityTime(comment.CreatedUtc), 11, "Muted"); time.Margin = new Thickness(0, 0, 14, 0);
            commentActions.Children.Add(time);
            // Only published comments can be replied to or reported. Replying is also hidden when
            // the post is locked.
            if (comment.State == "published")
            {
                if (!post.Locked)
                {
                    var reply = CommunityButton("回复", () =>
                    {
                        // Appends an @mention. A newline is added only when the text is not empty
                        // and does not already end in whitespace. "thanks" becomes "thanks\n@Ann
                        // ", and an empty box becomes "@Ann ".
                        replyInput.Text += (replyInput.Text.Length == 0 || char.IsWhiteSpace(replyInput.Text[^1]) ? "" : "\n") + "@" + comment.DisplayName + " ";
                        // The caret moves to the end and the box scrolls into view, so typing
                        // continues after the mention.
                        replyInput.Focus(); replyInput.CaretIndex = replyInput.Text.Length; replyInput.BringIntoView();
                    });
                    reply.Margin = new Thickness(0);
                    reply.MinHeight = 28;
                    commentActions.Children.Add(reply);
                }

                var report = CommunityButton("举报", () => ShowCommunityReport(post.Id, comment.Id));
                report.Margin = new Thickness(0);
                report.MinHeight = 28;
                commentActions.Children.Add(report);
            }

            text.Children.Add(commentActions);
            commentList.Children.Add(row);
        }
        // Comment paging uses pages of 50. With 120 comments, page 3 gives 150, which is not below
        // 120, so next is disabled.
        if (post.CommentTotal > 50)
        {
            var commentPager = new WrapPanel();
            var previous = CommunityButton("上一页回复", () => RunCommunity(async () => { communityCommentPage--; await LoadCommunity(); }));
            previous.IsEnabled = communityCommentPage > 1; commentPager.Children.Add(previous);
            var next = CommunityButton("下一页回复", () => RunCommunity(async () => { communityCommentPage++; await LoadCommunity(); }));
            next.IsEnabled = communityCommentPage * 50 < post.CommentTotal; commentPager.Children.Add(next);
            commentList.Children.Add(commentPager);
        }
        communityItems.Children.Add(CommunityCard(commentList));

        var replyPanel = new StackPanel();
        // The reply area appears only for published, unlocked posts. Only here is
        // communityReplyInput pointed at the box, so any other detail view leaves it null.
        if (post.State == "published" && !post.Locked)
        {
            communityReplyInput = replyInput;
            replyPanel.Children.Add(CommunityText("参与讨论", 16, "Ink"));
            replyPanel.Children.Add(replyInput);
            // The hint depends on sign-in: signed-out users are told replies need a login and that
            // their text is kept.
            var status = CommunityText(accountUser == null ? "登录后即可回复，输入内容会暂存。" : "回复审核后公开。", 12, "Muted");
            replyPanel.Children.Add(status);
            // Declared before assignment so the click handler can pass this same button to
            // RunCommunity.
            Button submit = null;
            submit = CommunityButton("提交评论", () =>
            {
                // The account check comes first. A blank or whitespace-only reply sets a message
                // in the status line and sends nothing.
                if (!RequireAccount("reply")) return;
                if (replyInput.Text.Trim().Length == 0) { status.Text = "请先填写评论内容。"; return; }
                RunCommunity(async () =>
                {
                    // The trimmed text is posted. If this call throws, the clearing lines below do
                    // not run, so the box and saved draft keep the text.
                    await ProductService.Send<JsonElement>("posts/" + post.Id + "/comments", new { body = replyInput.Text.Trim() }, false);
                    replyInput.Clear();
                    communityReplyDrafts.Remove(post.Id);
                    try
                    {
                        await LoadCommunity();
                        communityNotice.Text = "回复已提交审核";
                    }
                    catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or ServiceFailure)
                    {
                        // The server has already recorded the comment. A refresh
                        // failure must not invite a duplicate submission or look
                        // like the reply failed.
                        status.Text = communityNotice.Text = "回复已提交审核，列表暂未刷新。请稍后刷新查看，无需重复提交。";
                    }
                }, status, submit);
            }, true);
            // With no signed-in user both comparisons are true, so the button stays enabled and
            // the click reaches the login prompt. Muted or blocked users get a disabled button.
            submit.IsEnabled = accountUser?.CommunityMuted != true && accountUser?.CommunityBlocked != true;
            submit.HorizontalAlignment = HorizontalAlignment.Right;
            submit.Margin = new Thickness(0, 12, 0, 0);
            replyPanel.Children.Add(submit);
        }
        else replyPanel.Children.Add(CommunityText(post.Locked ? "这篇帖子已锁定，仍可查看已有讨论。" : "帖子审核通过后将开放回复。", 12, "Muted"));
        communityItems.Children.Add(CommunityCard(replyPanel));
    }
}
