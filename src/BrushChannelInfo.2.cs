namespace DRAVEVIO.Robotics.Paint.PIB
{
    /// <summary>
    /// The delegate which can be used for the <see cref="BrushDevice.OnBrushFactorChanged"/> event.
    /// </summary>
    /// <param name="brushChannel">
    /// The <see cref="BrushChannelInfo"/> of changed brush channel.
    /// </param>
    public delegate void OnBrushFactorChangedDelegate(BrushChannelInfo brushChannel);
}
