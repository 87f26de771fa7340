using System.Threading;
using System;

public class Timer
{
    private TimeSpan period;
    private readonly Action callback;
    private readonly Thread clock;
    private bool alive = true;

    // Constructor takes in a frequency rate and a function to call when the time comes
    public Timer(float frequency, Action callback)
    {
        period = TimeSpan.FromSeconds(1d / frequency);
        this.callback = callback;
        clock = new Thread(new ThreadStart(Run));
    }

    public void Start()
    {
        clock.Start();
    }

    public void Stop()
    {
        alive = false;
    }

    private void Run() {
        while (alive) {
            callback.Invoke();
            Thread.Sleep(period);
        }
    }
}
