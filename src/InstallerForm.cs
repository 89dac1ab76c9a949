/*
 * Drives a three-page setup wizard. When the form is first shown, it loads the saved data folder
 * and asks the user to accept a preview-release notice. If an older package is present, it hands
 * off to a reboot-and-resume path instead of showing any page. Otherwise the Welcome page's button
 * runs InstallAsync, which walks four steps, each mirrored by a status label on the Installing
 * page, then shows Complete and launches the guide. ShowPage rebuilds the page area and calls
 * UpdateButtons, and _operationInProgress, shared by the install, reboot and guide paths, disables
 * the buttons and blocks user closing.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace PelsaTra.VirtualPrinter.Installer;

internal sealed class InstallerForm : Form {
    private const string WindowTitle = "仮想印刷物ソリューション「ほぼ紙」 セットアップ";

    /// <summary>
    /// True when the wizard starts again after the reboot that follows removing an older version.
    /// It skips the preview notice, the old-version check and the sign-in reset, and adds a resume
    /// banner on the Welcome page.
    /// </summary>
    private readonly bool _resume;
    private readonly Panel _pageHost = new();
    private readonly Label _titleLabel = new();
    private readonly Button _nextButton = new();
    private readonly Button _cancelButton = new();
    /// <summary>
    /// Four slots, one per step built by BuildInstallingPage. SetInstallStatus indexes into this
    /// array, so that step list and this length must match. Entries stay null until the Installing
    /// page is built.
    /// </summary>
    private readonly Label[] _installStatusLabels = new Label[4];
    /// <summary>
    /// Empty until OnShownAsync fills it. InstallAsync normalizes it again and stores the result
    /// back.
    /// </summary>
    private string _dataRoot = string.Empty;
    /// <summary>
    /// Holds default(InstallerPage) until ShowPage first runs. MoveNextAsync and UpdateButtons
    /// branch on it.
    /// </summary>
    private InstallerPage _page;
    /// <summary>
    /// Set while installing, removing the old version or launching the guide. While it is true,
    /// OnFormClosing cancels user closes and UpdateButtons disables both buttons.
    /// </summary>
    private bool _operationInProgress;

    public InstallerForm(bool resume) {
        _resume = resume;
        // Automatic scaling is off, so layout sizes come from the WindowSizing scale calls rather
        // than from WinForms rescaling.
        AutoScaleMode = AutoScaleMode.None;
        Text = WindowTitle;
        StartPosition = FormStartPosition.Manual;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        BackColor = Color.FromArgb(247, 249, 252);
        Font = new Font("Yu Gothic UI", 10, FontStyle.Regular, GraphicsUnit.Point);
        // Sizes and centers the window on the screen under the mouse pointer, which is why
        // StartPosition is Manual.
        var currentScreen = Screen.FromPoint(Cursor.Position);
        WindowSizing.ApplyClientSizeAndCenter(this, WindowSizing.Kind.Installer, currentScreen, resizable: true);
        // Icon extraction is best effort; any failure keeps the default form icon.
        try {
            var path = Environment.ProcessPath;
            if (!string.IsNullOrWhiteSpace(path)) {
                Icon = Icon.ExtractAssociatedIcon(path);
            }
        }
        catch {
        }

        Controls.Add(BuildShell());
        FormClosing += OnFormClosing;
        // All startup dialogs and checks run after the form is visible, so their message boxes
        // have the window as owner.
        Shown += OnShownAsync;
    }

    /// <summary>
    /// Three rows: a fixed header, a page area taking the remaining height, and a fixed footer.
    /// </summary>
    private Control BuildShell() {
        var shell = new TableLayoutPanel {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 3,
            Padding = Padding.Empty,
            Margin = Padding.Empty
        };
        shell.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        shell.RowStyles.Add(new RowStyle(SizeType.Absolute, WindowSizing.ScaleY(this, 92)));
        shell.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        shell.RowStyles.Add(new RowStyle(SizeType.Absolute, WindowSizing.ScaleY(this, 88)));
        shell.Controls.Add(BuildHeader(), 0, 0);
        shell.Controls.Add(BuildPageHost(), 0, 1);
        shell.Controls.Add(BuildFooter(), 0, 2);
        return shell;
    }

    private Control BuildHeader() {
        var header = new Panel {
            Dock = DockStyle.Fill,
            BackColor = Color.FromArgb(232, 241, 254),
            Padding = WindowSizing.ScalePadding(this, 60, 12, 60, 12),
            Margin = Padding.Empty
        };
        // Each Build*Page method replaces this text. AutoEllipsis trims long titles instead of
        // wrapping them.
        _titleLabel.AutoSize = false;
        _titleLabel.Dock = DockStyle.Fill;
        _titleLabel.Font = new Font(Font.FontFamily, 22, FontStyle.Bold);
        _titleLabel.ForeColor = Color.FromArgb(20, 31, 47);
        _titleLabel.TextAlign = ContentAlignment.MiddleLeft;
        _titleLabel.AutoEllipsis = true;
        _titleLabel.Margin = Padding.Empty;
        header.Controls.Add(_titleLabel);
        return header;
    }

    /// <summary>
    /// The single container whose children ShowPage disposes and replaces on every page change.
    /// </summary>
    private Control BuildPageHost() {
        _pageHost.Dock = DockStyle.Fill;
        _pageHost.BackColor = Color.White;
        _pageHost.Padding = WindowSizing.ScalePadding(this, 72, 38, 72, 32);
        return _pageHost;
    }

    private Control BuildFooter() {
        var footer = new TableLayoutPanel {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 1,
            Padding = WindowSizing.ScalePadding(this, 34, 16, 34, 16),
            BackColor = Color.FromArgb(247, 249, 252),
            Margin = Padding.Empty
        };
        footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        // The left column holds an empty filler panel that takes the spare width, pushing the
        // auto-sized button row to the right edge.
        footer.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        var buttons = new FlowLayoutPanel {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Dock = DockStyle.Right,
            FlowDirection = FlowDirection.LeftToRight,
            WrapContents = false,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        ConfigurePrimaryButton(_nextButton, "インストール");
        ConfigureSecondaryButton(_cancelButton, "キャンセル");
        // Next routes by the current page: Welcome starts the install, Complete opens the guide,
        // and Installing does nothing.
        _nextButton.Click += async (_, _) => await MoveNextAsync();
        // Cancel goes through Close, so OnFormClosing can still veto it while an operation runs.
        _cancelButton.Click += (_, _) => Close();
        buttons.Controls.Add(_nextButton);
        buttons.Controls.Add(_cancelButton);
        footer.Controls.Add(new Panel(), 0, 0);
        footer.Controls.Add(buttons, 1, 0);
        return footer;
    }

    private async void OnShownAsync(object? sender, EventArgs e) {
        // A null resume state or a null DataRoot falls back to DefaultDataRoot before normalizing.
        _dataRoot = InstallerServices.NormalizeDataRoot(
            InstallerServices.LoadResumeState()?.DataRoot ?? InstallerServices.DefaultDataRoot);

        if (!_resume) {
            var acknowledged = MessageBox.Show(
                this,
                "本ソフトウェアは、正式提供前の開発中版（評価版）です。\r\n\r\n正式版とは仕様・画面・動作が異なる場合があり、予告なく仕様変更、一時的な機能停止、または提供方法の変更を行うことがあります。\r\n\r\n検証期間中に、最新版への更新や再インストールをお願いする場合があります。また、正式サービスの提供開始に伴い、本開発中版が利用できなくなる場合があります。\r\n\r\n継続的な業務運用を前提とせず、評価・検証目的でご利用ください。",
                "開発中版のご利用について",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Information);
            // Anything but OK, including dismissing the box, ends the wizard.
            if (acknowledged != DialogResult.OK) {
                Close();
                return;
            }
        }

        // Short-circuits on resume, so the package check never runs and a resumed run always
        // reaches the Welcome page.
        var installed = !_resume && await InstallerServices.IsPackageInstalledAsync();
        if (installed) {
            var result = MessageBox.Show(
                this,
                "ほぼ紙仮想プリンタードライバーの前のバージョンが見つかりました。\r\n\r\n前のバージョンをアンインストールしてWindowsを再起動し、再起動後にこのセットアップを自動的に再開します。\r\n\r\n続けますか？",
                "前のバージョンを削除",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);
            if (result != DialogResult.Yes) {
                Close();
                return;
            }

            // On success the method returns with the form disabled and _operationInProgress still
            // true, so the user cannot close or interact with it.
            try {
                _operationInProgress = true;
                UseWaitCursor = true;
                Enabled = false;
                await InstallerServices.PrepareReinstallAndRebootAsync(_dataRoot);
            }
            catch (OperationCanceledException ex) {
                MessageBox.Show(this, ex.Message, WindowTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                _operationInProgress = false;
                UseWaitCursor = false;
                Enabled = true;
                Close();
            }
            catch (Exception ex) {
                MessageBox.Show(
                    this,
                    ex.Message,
                    "前のバージョンを削除できませんでした",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                _operationInProgress = false;
                UseWaitCursor = false;
                Enabled = true;
                Close();
            }

            return;
        }

        ShowPage(InstallerPage.Welcome);
    }

    /// <summary>
    /// Records the page and disposes the old page's controls, which also frees diagram bitmaps
    /// through their Disposed handlers. It then builds the new page and refreshes the buttons.
    /// </summary>
    private void ShowPage(InstallerPage page) {
        _page = page;
        // The snapshot is taken first because Clear empties the collection that the disposal loop
        // needs.
        var old = _pageHost.Controls.Cast<Control>().ToArray();
        _pageHost.Controls.Clear();
        foreach (var control in old) {
            control.Dispose();
        }

        switch (page) {
            case InstallerPage.Welcome:
                BuildWelcomePage();
                break;
            case InstallerPage.Installing:
                BuildInstallingPage();
                break;
            case InstallerPage.Complete:
                BuildCompletePage();
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(page), page, null);
        }

        UpdateButtons();
    }

    private void BuildWelcomePage() {
        _titleLabel.Text = "仮想印刷物ソリューション「ほぼ紙」";
        var stack = CreateStack();
        if (_resume) {
            stack.Controls.Add(CreateHighlight("前のバージョンの削除後、セットアップを再開しました。"));
        }

        stack.Controls.Add(CreateParagraph(
            "仮想印刷物ソリューション「ほぼ紙」は、普段どおり印刷するだけで、印刷物をiPhone / iPadに表示できる仮想プリンターです。受信した印刷物には手書きでき、手書き済みのPDFをプリンタードライバーに同梱されているダウンロードアプリからPCへ戻せます。",
            10.4f));
        // Null when any embedded image is missing; the page is then built without the diagram.
        var diagram = CreateSystemDiagram();
        if (diagram is not null) {
            stack.Controls.Add(diagram);
        }

        stack.Controls.Add(CreateParagraph(
            "インストールをクリックするとこのPCにほぼ紙仮想プリンタードライバーをインストールします。",
            9.5f));
        stack.Controls.Add(CreateParagraph(
            "インストール後は、そのままiPhone / iPadアプリの導入、Appleでのサインイン、最初の印刷、ダウンロードアプリで手書き済みPDFをPCへ戻すところまでをご案内します。",
            9.5f));

        _pageHost.Controls.Add(stack);
    }

    private void BuildInstallingPage() {
        _titleLabel.Text = "ほぼ紙をインストールしています";
        var stack = CreateStack();
        stack.Controls.Add(CreateParagraph("完了するまで、この画面を閉じずにお待ちください。", 9.5f));
        // Order and count must match the indices 0 to 3 that InstallAsync passes to
        // SetInstallStatus, and the label array length.
        var steps = new[] {
            "プリンタードライバーのインストール",
            "プリンターインスタンスの作成",
            "ポップアップ・コントロールパネルの登録",
            "スタートメニューの作成"
        };
        for (var i = 0; i < steps.Length; i++) {
            var label = new Label {
                AutoSize = false,
                Width = GetContentWidth(),
                Height = WindowSizing.ScaleY(this, 50),
                Text = "○  " + steps[i],
                Font = new Font(Font.FontFamily, 10, FontStyle.Regular),
                ForeColor = Color.FromArgb(82, 96, 116),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = WindowSizing.ScalePadding(this, 14, 0, 0, 0),
                BackColor = Color.FromArgb(248, 250, 253),
                Margin = WindowSizing.ScalePadding(this, 0, 0, 0, 10)
            };
            _installStatusLabels[i] = label;
            stack.Controls.Add(label);
        }

        _pageHost.Controls.Add(stack);
    }

    private void BuildCompletePage() {
        _titleLabel.Text = "インストールが完了しました";
        var stack = CreateStack();
        stack.Controls.Add(CreateParagraph(
            "続いて、最初の使い方を確認するセットアップガイドを開きます。",
            9.5f));
        stack.Controls.Add(CreateHighlight(
            "✓ ほぼ紙 仮想プリンターを使用できるようになりました。"));
        stack.Controls.Add(CreateParagraph(
            "セットアップガイドは、あとから「ほぼ紙 コントロールパネル」のガイドタブから何度でも開けます。",
            9.6f));

        _pageHost.Controls.Add(stack);
    }

    private async Task MoveNextAsync() {
        if (_page == InstallerPage.Welcome) {
            await InstallAsync();
        }
        else if (_page == InstallerPage.Complete) {
            LaunchGuideAndClose();
        }
    }

    private async Task InstallAsync() {
        string dataRoot;
        try {
            // A throw here is reported and leaves the user on the Welcome page with nothing
            // changed.
            dataRoot = InstallerServices.NormalizeDataRoot(_dataRoot);
        }
        catch (Exception ex) {
            MessageBox.Show(
                this,
                ex.Message,
                "作業データの保存先を準備できませんでした",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }

        _dataRoot = dataRoot;
        // Set before ShowPage so that UpdateButtons sees the busy state.
        _operationInProgress = true;
        ShowPage(InstallerPage.Installing);
        UseWaitCursor = true;
        try {
            InstallerServices.ResetInstallLog();
            InstallerServices.AppendInstallLog(
                "Install started. Architecture=" + InstallerServices.NativeArchitectureName + ", DataRoot=" + dataRoot);
            // A fresh install clears stored sign-in data; a resumed run keeps it.
            if (!_resume) {
                InstallerServices.ClearAuthenticationForFreshInstall();
            }
            Directory.CreateDirectory(dataRoot);
            InstallerServices.SaveInstallPreferences(dataRoot);
            SetInstallStatus(0, "progress");
            var bundlePath = InstallerServices.ExtractBundle();
            InstallerServices.AppendInstallLog("Bundle extracted: " + bundlePath);
            // The extracted bundle is deleted whether the install succeeds or throws.
            try {
                await InstallerServices.InstallBundleAsync(bundlePath);
            } finally {
                InstallerServices.DeleteExtractedBundle(bundlePath);
            }

            SetInstallStatus(0, "done");
            SetInstallStatus(1, "progress");
            // Waits up to 45 seconds for the printer. A timeout marks the step with a warning but
            // does not stop the install.
            var printerReady = await InstallerServices.WaitForPrinterAsync(TimeSpan.FromSeconds(45));
            SetInstallStatus(1, printerReady ? "done" : "warning");
            InstallerServices.AppendInstallLog($"Printer detected: {printerReady}");

            SetInstallStatus(2, "progress");
            // Polls up to 20 times at 500 ms, about 10 seconds. The check after the loop decides
            // the result, so an alias that appears at the last moment still counts as done.
            for (var retry = 0; retry < 20; retry++) {
                if (InstallerServices.IsControlPanelAliasAvailable()) {
                    break;
                }

                await Task.Delay(500);
            }
            var controlPanelReady = InstallerServices.IsControlPanelAliasAvailable();
            SetInstallStatus(2, controlPanelReady ? "done" : "warning");
            InstallerServices.AppendInstallLog($"Control panel alias detected: {controlPanelReady}");

            SetInstallStatus(3, "progress");
            InstallerServices.CreateStartMenuShortcuts();
            SetInstallStatus(3, "done");
            // Resume state is cleared only after every step succeeds, so an earlier failure keeps
            // it for the next run.
            InstallerServices.ClearResumeState();
            InstallerServices.AppendInstallLog("Install completed.");
            ShowPage(InstallerPage.Complete);
            // Forces the Complete page to paint before the 2-second pause, after which the guide
            // opens without a click.
            Refresh();
            await Task.Delay(2000);
            LaunchGuideAndClose();
        }
        catch (Exception ex) {
            InstallerServices.AppendInstallLog("Install failed: " + ex.GetType().FullName + ": " + ex.Message);
            MessageBox.Show(
                this,
                ex.Message + "\r\n\r\nログ: " + InstallerServices.InstallLogPath,
                "ほぼ紙をインストールできませんでした",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            _operationInProgress = false;
            UseWaitCursor = false;
            ShowPage(InstallerPage.Welcome);
        }
    }

    /// <summary>
    /// Cache cleanup is scheduled on both paths. On success the busy flag is cleared before Close,
    /// so OnFormClosing lets the close through.
    /// </summary>
    private void LaunchGuideAndClose() {
        try {
            InstallerServices.LaunchSetupGuide();
            InstallerServices.ScheduleCacheCleanupAfterExit();
            _operationInProgress = false;
            Close();
        }
        catch (Exception ex) {
            InstallerServices.ScheduleCacheCleanupAfterExit();
            _operationInProgress = false;
            UseWaitCursor = false;
            MessageBox.Show(
                this,
                "セットアップガイドを自動的に開けませんでした。\r\n\r\nスタートメニューの「ほぼ紙 コントロールパネル」を開き、ガイドタブから開始してください。\r\n\r\n" + ex.Message,
                WindowTitle,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            UpdateButtons();
        }
    }

    /// <summary>
    /// Rewrites a step label in place, keeping the text after the three-character marker and adding
    /// the new state's marker and colors. For example, "○  " plus a title becomes "✓  " plus the
    /// same title for "done". Unknown states leave the text unchanged but still repaint, and
    /// out-of-range indexes are ignored.
    /// </summary>
    private void SetInstallStatus(int index, string state) {
        if (index < 0 || index >= _installStatusLabels.Length) {
            return;
        }

        var label = _installStatusLabels[index];
        // Labels of three characters or fewer keep their full text as the title.
        var title = label.Text.Length > 3 ? label.Text.Substring(3) : label.Text;
        switch (state) {
            case "progress":
                label.Text = "…  " + title;
                label.ForeColor = Color.FromArgb(0, 91, 190);
                label.BackColor = Color.FromArgb(232, 242, 255);
                break;
            case "done":
                label.Text = "✓  " + title;
                label.ForeColor = Color.FromArgb(28, 121, 78);
                label.BackColor = Color.FromArgb(231, 247, 239);
                break;
            case "warning":
                label.Text = "△  " + title;
                label.ForeColor = Color.FromArgb(156, 96, 0);
                label.BackColor = Color.FromArgb(255, 246, 224);
                break;
        }

        // Repaints at once, so a state set just before synchronous work, such as creating
        // shortcuts, is visible while that work runs.
        label.Refresh();
    }

    /// <summary>
    /// Buttons are visible and usable only on Welcome. The text is reset and widths are re-fitted
    /// with minimums of 180 and 160 scaled units.
    /// </summary>
    private void UpdateButtons() {
        var showPrimary = _page == InstallerPage.Welcome;
        _nextButton.Visible = showPrimary;
        _cancelButton.Visible = showPrimary;
        _nextButton.Enabled = showPrimary && !_operationInProgress;
        _cancelButton.Enabled = showPrimary && !_operationInProgress;
        _nextButton.Text = "インストール";
        FitButtonToText(_nextButton, 180);
        FitButtonToText(_cancelButton, 160);
    }

    private void OnFormClosing(object? sender, FormClosingEventArgs e) {
        // User-initiated closes, such as the title-bar button or Cancel, are cancelled while busy.
        // Other close reasons, such as Windows shutdown, proceed.
        if (_operationInProgress && e.CloseReason == CloseReason.UserClosing) {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Uses the page host's client width, or the form's before layout gives the host a size. It
    /// subtracts the host padding, a vertical scrollbar's width and 8 scaled units, and never
    /// returns less than 1.
    /// </summary>
    private int GetContentWidth() {
        var clientWidth = _pageHost.ClientSize.Width > 0 ? _pageHost.ClientSize.Width : ClientSize.Width;
        var available = clientWidth
            - _pageHost.Padding.Horizontal
            - SystemInformation.VerticalScrollBarWidth
            - WindowSizing.ScaleX(this, 8);
        return Math.Max(1, available);
    }

    /// <summary>
    /// Lays the three images in one row at a shared height so that their widths plus the gaps fill
    /// the content width. For example, width 800, gap 8 and ratios 1.5, 1.0 and 2.0 give an
    /// available width of 784 and a ratio sum of 4.5, so the height is 174 and the widths are 261,
    /// 174 and 348 (sum 783). The last image widens to 349 to absorb the 1-pixel rounding error.
    /// </summary>
    private Control? CreateSystemDiagram() {
        var resources = new[] {
            "InstallerPrint.png",
            "InstallerHandwrite.png",
            "FeatureDocumentDownloader.png"
        };
        var images = new List<Image>();
        try {
            foreach (var resource in resources) {
                // A missing resource disposes the bitmaps already copied and drops the whole
                // diagram.
                using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
                if (stream is null) {
                    foreach (var image in images) {
                        image.Dispose();
                    }

                    return null;
                }

                using var source = Image.FromStream(stream);
                // Copied into a new Bitmap because Image.FromStream needs its stream kept open,
                // and the stream is disposed at the end of this iteration.
                images.Add(new Bitmap(source));
            }

            var width = GetContentWidth();
            var gap = WindowSizing.ScaleX(this, 8);
            var availableWidth = Math.Max(1, width - gap * (images.Count - 1));
            var ratioSum = images.Sum(image => image.Width / (double)image.Height);
            var commonHeight = Math.Max(1, (int)Math.Floor(availableWidth / ratioSum));
            var displayWidths = images
                .Select(image => Math.Max(1, (int)Math.Round(commonHeight * (image.Width / (double)image.Height))))
                .ToArray();
            var widthError = availableWidth - displayWidths.Sum();
            displayWidths[^1] = Math.Max(1, displayWidths[^1] + widthError);

            var diagram = new Panel {
                Width = width,
                Height = commonHeight,
                BackColor = Color.White,
                Margin = WindowSizing.ScalePadding(this, 0, 34, 0, 36),
                Padding = Padding.Empty
            };

            var x = 0;
            for (var i = 0; i < images.Count; i++) {
                var image = images[i];
                var picture = new PictureBox {
                    Image = image,
                    Location = new Point(x, 0),
                    Size = new Size(displayWidths[i], commonHeight),
                    SizeMode = PictureBoxSizeMode.Zoom,
                    BackColor = Color.White,
                    Margin = Padding.Empty
                };
                // Each bitmap belongs to its PictureBox and is freed when that box is disposed, as
                // when ShowPage clears the page.
                picture.Disposed += (_, _) => image.Dispose();
                diagram.Controls.Add(picture);
                x += displayWidths[i] + gap;
            }

            return diagram;
        }
        catch {
            foreach (var image in images) {
                image.Dispose();
            }

            throw;
        }
    }

    private static FlowLayoutPanel CreateStack() {
        return new FlowLayoutPanel {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoScroll = true,
            BackColor = Color.White,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
    }

    /// <summary>
    /// MaximumSize with height 0 lets AutoSize wrap text at the content width and grow in height.
    /// </summary>
    private Label CreateParagraph(string text, float size, FontStyle style = FontStyle.Regular) {
        return new Label {
            AutoSize = true,
            MaximumSize = new Size(GetContentWidth(), 0),
            Text = text,
            Font = new Font(Font.FontFamily, size, style),
            ForeColor = Color.FromArgb(46, 58, 76),
            Margin = WindowSizing.ScalePadding(this, 0, 0, 0, 20)
        };
    }

    private Label CreateHighlight(string text) {
        return new Label {
            AutoSize = true,
            MaximumSize = new Size(GetContentWidth(), 0),
            Text = text,
            Font = new Font(Font.FontFamily, 9.6f, FontStyle.Bold),
            ForeColor = Color.FromArgb(0, 91, 190),
            BackColor = Color.FromArgb(232, 242, 255),
            Padding = WindowSizing.ScalePadding(this, 16, 11, 16, 11),
            Margin = WindowSizing.ScalePadding(this, 0, 2, 0, 20)
        };
    }

    private static void ConfigurePrimaryButton(Button button, string text) {
        ConfigureButton(button, text, primary: true);
    }

    private static void ConfigureSecondaryButton(Button button, string text) {
        ConfigureButton(button, text, primary: false);
    }

    private static void ConfigureButton(Button button, string text, bool primary) {
        button.AutoSize = false;
        button.Height = WindowSizing.ScaleY(button, 54);
        button.Text = text;
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderSize = primary ? 0 : 1;
        button.FlatAppearance.BorderColor = Color.FromArgb(199, 209, 223);
        button.BackColor = primary ? Color.FromArgb(0, 105, 218) : Color.White;
        button.ForeColor = primary ? Color.White : Color.FromArgb(35, 47, 65);
        button.Font = new Font("Yu Gothic UI", 10, primary ? FontStyle.Bold : FontStyle.Regular);
        button.Cursor = Cursors.Hand;
        button.Margin = WindowSizing.ScalePadding(button, 8, 0, 0, 0);
        button.UseVisualStyleBackColor = false;
        FitButtonToText(button);
    }

    /// <summary>
    /// Width is the larger of the scaled minimum and the measured single-line text width plus 52
    /// scaled units of side space.
    /// </summary>
    private static void FitButtonToText(Button button, int minimumWidth = 150) {
        var measured = TextRenderer.MeasureText(
            button.Text,
            button.Font,
            Size.Empty,
            TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
        button.Width = Math.Max(WindowSizing.ScaleX(button, minimumWidth), measured.Width + WindowSizing.ScaleX(button, 52));
    }
}
