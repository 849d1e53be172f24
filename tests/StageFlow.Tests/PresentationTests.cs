/*
 * Checks the remote HTTP server, the audience window and the transition service. The server takes
 * JSON POSTs to /command on a local port and moves the view model's selected slide with next,
 * previous and goto. It answers BadRequest for any body it cannot parse or carry out. The audience
 * window must settle on the last selected slide after quick changes, and transitions must finish
 * even for a zero duration.
 */
using System.Net;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using StageFlow.Models;
using StageFlow.Services;
using StageFlow.ViewModels;
using StageFlow.Views;
using StageFlow.Views.Controls;
using Xunit;

namespace StageFlow.Tests;

public class PresentationTests
{
    /// <summary>
    /// Three empty slides with the first one selected, so that each move can be checked by slide
    /// name.
    /// </summary>
    private static EditorViewModel ThreeSlides()
    {
        var viewModel = new EditorViewModel();
        foreach (var name in new[] { "One", "Two", "Three" })
            viewModel.Slides.Add(new Slide { Name = name });
        viewModel.SelectedSlide = viewModel.Slides[0];
        return viewModel;
    }

    private static async Task<HttpStatusCode> Send(HttpClient client, string body) =>
        (await client.PostAsync("http://127.0.0.1:18085/command", new StringContent(body))).StatusCode;

    [AvaloniaFact]
    public async Task TheRemoteServer_MovesTheSlide_RefusesBadCommands_AndStops()
    {
        var viewModel = ThreeSlides();
        // Both server tests use this port, and each stops its server at its end.
        viewModel.StartRemoteServer(18085);
        using var client = new HttpClient();

        Assert.Equal(HttpStatusCode.OK, await Send(client, """{"command":"next"}"""));
        Assert.Equal("Two", viewModel.SelectedSlide?.Name);
        Assert.Equal(HttpStatusCode.OK, await Send(client, """{"command":"goto","slideIndex":2}"""));
        Assert.Equal("Three", viewModel.SelectedSlide?.Name);
        // A body that is not JSON is refused and leaves the slide where it was.
        Assert.Equal(HttpStatusCode.BadRequest, await Send(client, "next"));
        Assert.Equal("Three", viewModel.SelectedSlide?.Name);
        Assert.True(viewModel.IsRemoteServerRunning);
        Assert.EndsWith(":18085/", viewModel.RemoteConnectionUrl);

        viewModel.StopRemoteServerCommand.Execute(null);

        Assert.False(viewModel.IsRemoteServerRunning);
        Assert.Empty(viewModel.RemoteConnectionUrl);
        // Once the server is stopped, nothing accepts the connection, so the client throws instead
        // of returning a status.
        await Assert.ThrowsAsync<HttpRequestException>(() => Send(client, """{"command":"previous"}"""));
    }

    [AvaloniaFact]
    public async Task RemoteCommands_StayAtTheEnds_AndRefuseWhatTheyCannotDo()
    {
        var viewModel = ThreeSlides();
        viewModel.StartRemoteServer(18085);
        using var client = new HttpClient();

        // Previous on the first slide and next on the last both return OK without moving, so the
        // selection holds at the ends.
        Assert.Equal(HttpStatusCode.OK, await Send(client, """{"command":"previous"}"""));
        Assert.Equal("One", viewModel.SelectedSlide?.Name);
        // Goto outside 0 to 2, goto without an index, and an unknown command are each refused and
        // leave the slide as it was.
        Assert.Equal(HttpStatusCode.BadRequest, await Send(client, """{"command":"goto","slideIndex":3}"""));
        Assert.Equal(HttpStatusCode.BadRequest, await Send(client, """{"command":"goto","slideIndex":-1}"""));
        Assert.Equal(HttpStatusCode.BadRequest, await Send(client, """{"command":"goto"}"""));
        Assert.Equal(HttpStatusCode.BadRequest, await Send(client, """{"command":"blackout"}"""));
        Assert.Equal("One", viewModel.SelectedSlide?.Name);
        Assert.Equal(HttpStatusCode.OK, await Send(client, """{"command":"goto","slideIndex":2}"""));
        Assert.Equal(HttpStatusCode.OK, await Send(client, """{"command":"next"}"""));
        Assert.Equal("Three", viewModel.SelectedSlide?.Name);
        viewModel.StopRemoteServerCommand.Execute(null);
    }

    [AvaloniaFact]
    public async Task ThePresentationWindow_EndsOnTheLastLiveSlide_WithOnlyItsView()
    {
        var viewModel = ThreeSlides();
        viewModel.Slides[1].Transition.Type = TransitionType.Fade;
        viewModel.Slides[1].Transition.Duration = 0.1;
        viewModel.Slides[2].Transition.Type = TransitionType.SlideLeft;
        viewModel.Slides[2].Transition.Duration = 0.1;
        var window = new PresentationWindow(viewModel);
        window.Show();
        var stage = window.FindControl<Panel>("Stage")!;
        SlideView Shown() => (SlideView)Assert.Single(stage.Children);

        // The second change lands while the Fade is playing, so the window's loop goes on to the
        // SlideLeft. The poll waits up to about 2 seconds (100 tries of 20 ms) for a single view
        // showing slide 3.
        viewModel.SelectedSlide = viewModel.Slides[1];
        viewModel.SelectedSlide = viewModel.Slides[2];
        for (var tries = 0; tries < 100 && (stage.Children.Count > 1 || Shown().Slide != viewModel.Slides[2]); tries++)
            await Task.Delay(20);

        Assert.Same(viewModel.Slides[2], Shown().Slide);
        Assert.True(Shown().IsVisible);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Transitions_CutAtOnceWithNone_AndStillEndForDurationsUnder50Milliseconds()
    {
        var panel = new Panel();
        new Window { Content = panel }.Show();
        var (outgoing, incoming) = (new Border(), new Border { IsVisible = false });
        panel.Children.AddRange([outgoing, incoming]);
        var transitions = new TransitionService();

        // With None the task is already complete and the visibility has swapped, even though
        // Duration is 5.
        var cut = transitions.PlayAsync(outgoing, incoming, new TransitionSettings { Type = TransitionType.None, Duration = 5 });
        Assert.True(cut.IsCompleted);
        Assert.Equal((false, true), (outgoing.IsVisible, incoming.IsVisible));

        // A zero-length Fade must still complete, bounded here by 5 seconds, and leave the
        // incoming view fully opaque.
        await transitions.PlayAsync(incoming, outgoing, new TransitionSettings { Type = TransitionType.Fade, Duration = 0 })
            .WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal((false, true, 1d), (incoming.IsVisible, outgoing.IsVisible, outgoing.Opacity));
    }
}
