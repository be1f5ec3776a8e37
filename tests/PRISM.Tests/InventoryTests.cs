/*
 * Checks how the inventory is stored, imported, matched for renewal, filtered and sorted, exported
 * to CSV and read back, and how quick-access tiles are persisted. InventoryStore,
 * InventoryViewModel and HomeViewModel are used side by side over one inventory file on disk. The
 * constructor empties that file before every test, so each test starts from nothing and its counts
 * hold. Entries go in through the store or the view model, and every assertion then reads them
 * back through Load, Reload or a new view model, which proves they reached disk.
 */
using PRISM.Models;
using PRISM.Services;
using PRISM.ViewModels;

namespace PRISM.Tests;

public class InventoryTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this wipes the shared inventory before every
    /// one. Without it, entries left by an earlier test would break counts such as the 3 and 4
    /// asserted below.
    /// </summary>
    public InventoryTests() => InventoryStore.DeleteAll();

    [Fact]
    public void Store_RoundTrip_UpdateDelete_AndEditModeIsNotSaved()
    {
        var a = InventoryEntry.CreatePending("a.example", "/tmp/a.csr", "/tmp/a.key");
        // IsEditingMode is set to true so that the raw-file check below can prove this UI flag is
        // left out of the saved JSON.
        var b = new InventoryEntry { CommonName = "b.example", SerialNumber = "02", Issuer = "CN=X", IsEditingMode = true };
        InventoryStore.AddEntry(a);
        InventoryStore.AddEntry(b);

        // The raw file text is searched because Load alone could not show whether the property was
        // written and then ignored.
        Assert.DoesNotContain("IsEditingMode", File.ReadAllText(InventoryStore.InventoryFilePath));
        var loaded = InventoryStore.Load();
        // Load returns entries in the order they were added, a before b, matched here by Id.
        Assert.Equal([a.Id, b.Id], loaded.Select(e => e.Id));
        Assert.True(loaded[0].IsPending);

        // The entry at index 1 is b. After it is updated and a is deleted, the single survivor
        // must carry the new notes, which shows the update was saved and the delete removed only
        // a.
        loaded[1].Notes = "renew in May";
        InventoryStore.UpdateEntry(loaded[1]);
        InventoryStore.DeleteEntry(a.Id);

        var left = Assert.Single(InventoryStore.Load());
        Assert.Equal("renew in May", left.Notes);
    }

    [Fact]
    public void AddFromFile_SkipsCertificatesAlreadyPresent_AndPasswordPfxAddsNothing()
    {
        var pki = new TestPki();
        var dir = TestSetup.NewDir();
        // TestPki makes a leaf, an intermediate and a root certificate. Pem joins the three into
        // one PEM file, so a single import sees three certificates.
        var chain = pki.Write(dir, "chain.pem", TestPki.Pem(pki.Leaf, pki.Inter, pki.Root));

        // The first import adds one entry per certificate, 3 in all. The second import adds 0
        // because every certificate is already stored.
        Assert.Equal(3, InventoryStore.AddFromFile(chain));
        Assert.Equal(0, InventoryStore.AddFromFile(chain));
        // The PFX is written with password "pw", but AddFromFile is given no password, so it adds
        // nothing and does not throw. The count below stays at 3.
        Assert.Equal(0, InventoryStore.AddFromFile(pki.WritePfx(dir, "pw")));
        Assert.Equal(3, InventoryStore.Load().Count);
    }

    [Fact]
    public void FindRenewalCandidate_MatchesSameSubjectWithOtherSerial()
    {
        var dir = TestSetup.NewDir();
        var old = new TestPki("renew.example");
        InventoryStore.AddFromFile(old.WriteDer(dir, "old.cer", old.Leaf));
        // A second TestPki with the same name gives a leaf with the same subject but a different
        // serial, which is the shape of a renewal.
        var renewed = InventoryEntry.FromCertDetails(CertificateService.ParseCertDetails(new TestPki("renew.example").Leaf), "new.cer");
        var same = InventoryEntry.FromCertDetails(CertificateService.ParseCertDetails(old.Leaf), "old.cer");
        var other = InventoryEntry.FromCertDetails(CertificateService.ParseCertDetails(new TestPki("other.example").Leaf), "o.cer");

        // Only the renewed certificate finds a match, the stored old leaf. The same serial (57)
        // and a different subject (58) both give null.
        Assert.Equal(old.Leaf.SerialNumber, InventoryStore.FindRenewalCandidate(renewed)?.SerialNumber);
        Assert.Null(InventoryStore.FindRenewalCandidate(same));
        Assert.Null(InventoryStore.FindRenewalCandidate(other));
    }

    [Fact]
    public async Task ViewModel_ImportsFiltersSearchesSorts_AndCsvRoundTrips()
    {
        var pki = new TestPki();
        var dir = TestSetup.NewDir();
        var vm = new InventoryViewModel();
        // PrepareImportAsync only parses the files into PendingItems, and nothing is stored until
        // ConfirmImport accepts them.
        await vm.PrepareImportAsync([pki.Write(dir, "chain.pem", TestPki.Pem(pki.Leaf, pki.Inter, pki.Root))]);
        Assert.Equal(3, vm.PendingItems.Count);
        vm.ConfirmImport(vm.PendingItems.ToList());
        // This entry expired three days ago. It carries a tag to search on and notes that start
        // with '=' and hold a comma and quotes, which exercises CSV quoting on export.
        var expired = new InventoryEntry
        {
            CommonName = "old.example", SerialNumber = "01", Issuer = "CN=Y", Tags = ["legacy"],
            Notes = "=cmd, \"quoted\"", ValidUntil = DateTime.UtcNow.AddDays(-3)
        };
        InventoryStore.AddEntry(expired);
        // The entry went straight into the store, so the view model must Reload before its counts
        // include it.
        vm.Reload();

        // The total is 3 imported chain certificates plus the expired one, 4. AlertCount is 1
        // because only the expired entry raises an alert here.
        Assert.Equal(4, vm.TotalCount);
        Assert.Equal(1, vm.AlertCount);
        vm.SelectedFilter = "Expired";
        Assert.Equal(["old.example"], vm.FilteredEntries.Select(e => e.CommonName));
        vm.SelectedFilter = "Intermediate CA";
        Assert.Equal(["Test Intermediate CA"], vm.FilteredEntries.Select(e => e.CommonName));
        vm.SelectedFilter = "All";
        // The search matches the tag "legacy" although it is typed in upper case, so tag search
        // ignores case.
        vm.SearchText = "LEGACY";
        Assert.Equal(["old.example"], vm.FilteredEntries.Select(e => e.CommonName));
        vm.SearchText = "";
        // This order is case-insensitive: "old.example" comes before "Test…". An ordinal sort
        // would put uppercase 'T' before lowercase 'o'.
        vm.SelectedSort = "Name (A-Z)";
        Assert.Equal(["old.example", "Test Intermediate CA", "Test Root CA", "www.test.example"],
            vm.FilteredEntries.Select(e => e.CommonName));

        var csv = Path.Combine(dir, "inv.csv");
        File.WriteAllText(csv, vm.ExportCsv());
        // The store is emptied so that the four entries afterwards can only come from the CSV just
        // written.
        InventoryStore.DeleteAll();
        var fresh = new InventoryViewModel();
        await fresh.ImportFilesAsync([csv]);

        Assert.Equal(4, fresh.TotalCount);
        var back = InventoryStore.Load().Single(e => e.CommonName == "old.example");
        // After the round trip the notes keep their comma and quotes, and gain a leading
        // apostrophe in front of the '='.
        Assert.Equal("'=cmd, \"quoted\"", back.Notes);
        Assert.Equal(["legacy"], back.Tags);
        Assert.Equal(ExpiryStatus.Expired, back.ExpiryStatus);
        var leaf = InventoryStore.Load().Single(e => e.CommonName == "www.test.example");
        // Both sides are converted to UTC because NotAfter is in local time and the kind of the
        // value read from the CSV may differ.
        Assert.Equal(pki.Leaf.NotAfter.ToUniversalTime(), leaf.ValidUntil!.Value.ToUniversalTime());
        // SANs come back with their "DNS:" type prefix.
        Assert.Equal(["DNS:www.test.example"], leaf.SANs);
    }

    [Fact]
    public void QuickAccessTiles_AreSavedInOrder()
    {
        var home = new HomeViewModel();
        // The loop runs over a copy because RemoveTile changes Tiles while it is being enumerated.
        foreach (var t in home.Tiles.ToList()) home.RemoveTile(t);
        home.AddTile(HomeViewModel.AllTiles.Single(t => t.Tag == "clearpass"));
        home.AddTile(HomeViewModel.AllTiles.Single(t => t.Tag == "csr"));

        // A new HomeViewModel reads the saved tiles, and they must come back in the order they
        // were added.
        Assert.Equal(["clearpass", "csr"], new HomeViewModel().Tiles.Select(t => t.Tag));
    }
}
