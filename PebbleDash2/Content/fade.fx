// Fades what it draws a little towards black, so trails dim frame after frame.
sampler TextureSampler : register(s0);

float4 FadePixel(float2 texCoord : TEXCOORD0) : COLOR0
{
    return tex2D(TextureSampler, texCoord) * 0.95;
}

technique Fade
{
    pass Pass0
    {
        PixelShader = compile ps_2_0 FadePixel();
    }
}
