/*
 * Shows a sequence of splash textures, cross-fading each into the next through the _Trans and
 * _FadeTex properties of an ANovel/MainImage material. It then plays the title music and destroys
 * itself. num indexes tex. The step after the last texture fades to no texture, and passing that
 * step ends the splash and sets ANSystemConfig.SplashEnd.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ANovel
{
    public class ANSplash : MonoBehaviour
    {
        public RawImage image;
        public Texture2D[] tex;
        public float changeTime;
        public float timer;
        public int num;
        public MenuManager menu;

        public bool clickWait = true;

        public virtual void Start()
        {
            ANSystemConfig.SplashEnd = false;
            image.enabled = true;
            image.material = new Material(Shader.Find("ANovel/MainImage"));

            if ( num < tex.Length )  image.material.SetTexture( "_FadeTex", tex[ num ] );
            else if ( num == tex.Length )  image.material.SetTexture( "_FadeTex" , null ) ;
            else
            {
                 ANSystemConfig.SplashEnd = true;
                 menu.PlayTitleBGM();
                 GameObject.Destroy( this.gameObject );
            }

        }

        public virtual void Update()
        {
            timer += Time.deltaTime;

            // At step 4 the sequence holds until the player clicks or 3 seconds pass. The timer
            // then restarts from zero for the fade.
            if ( clickWait && num == 4 )
            {
                if ( Input.GetMouseButtonDown( 0 ) )
                {
                    clickWait = false;
                    timer = 0;
                }
                else
                {
                    if ( timer > 3f )
                    {
                        timer = 0;
                        clickWait = false;
                    }
                    return;
                }

            }

            // Trans goes from 0 to 1 over changeTime seconds. It is clamped at 0 while the timer
            // is negative after a step.
            float Trans = timer / changeTime;
            if( Trans < 0 ) Trans = 0;
            image.material.SetFloat( "_Trans", Trans);

            if( timer > changeTime )
            {
                // Subtracting 1.5 times changeTime leaves the timer negative by half of
                // changeTime, which gives a hold between fades. With changeTime 2, a timer of 2.01
                // becomes -0.99, about one second of hold.
                timer -= (changeTime * 1.5f);
                // The finished fade target becomes the shown texture before the next target is
                // chosen.
                image.texture = image.material.GetTexture( "_FadeTex" );
                if ( num > tex.Length )
                {
                    ANSystemConfig.SplashEnd = true;
                    menu.PlayTitleBGM();
                    GameObject.Destroy( this.gameObject );
                }
                else if ( num == tex.Length )
                {
                    image.material.SetTexture( "_FadeTex" , null ) ;
                }
                else
                {
                    image.material.SetTexture( "_FadeTex", tex[ num ] );
                }

                num++;
                image.material.SetFloat( "_Trans", 0);

            }
        }
    }
}
