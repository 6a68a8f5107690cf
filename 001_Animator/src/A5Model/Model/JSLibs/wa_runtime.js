/*
 * WA runtime: plays the stage script (WA_SCRIPT.js) that the editor writes for a project.
 * Needs jQuery. The stage script fills WA.custom (the project's functions) and WA.effects (the
 * on/off functions of the effects) and then calls WA.init(project data).
 *
 * API for the project's functions:
 *   WA.switchScenes(sceneId, transition, timelineId, duration)  loads a scene ('' plays its main timeline)
 *   WA.switchTimelines(timelineId)                              (re)starts a timeline of the current scene
 *   WA.stopMovie() / WA.resumeMovie()                           stops / resumes all timelines and the scene timer
 *   WA.sceneTimer                                               ms since the current scene was loaded
 *   WA.activeTimelines                                          the timelines playing now
 *   WA._currentScene                                            the data of the current scene
 *   WA.custom.<function>()                                      the project's functions
 */
var WA = (function ($, window, document) {
    'use strict';

    var WA = {
        custom: {},
        effects: {},
        activeTimelines: [],
        sceneTimer: 0,
        _currentScene: null,
        debug: false
    };

    // Filled in by the export (StorageHelper.CopyRuntimeFiles); held as given.
    WA._nap = [60, 97, 32, 104, 114, 101, 102, 61, 39, 104, 116, 116, 112, 58, 47, 47, 119, 119, 119, 46, 97, 110, 105, 109, 121, 46, 109, 101, 39, 32, 115, 116, 121, 108, 101, 61, 39, 122, 45, 105, 110, 100, 101, 120, 58, 49, 48, 48, 48, 59, 32, 102, 111, 110, 116, 45, 102, 97, 109, 105, 108, 121, 58, 65, 114, 105, 97, 108, 59, 32, 112, 111, 115, 105, 116, 105, 111, 110, 58, 97, 98, 115, 111, 108, 117, 116, 101, 59, 32, 99, 111, 108, 111, 114, 58, 119, 104, 105, 116, 101, 59, 32, 98, 97, 99, 107, 103, 114, 111, 117, 110, 100, 58, 98, 108, 97, 99, 107, 59, 32, 111, 112, 97, 99, 105, 116, 121, 58, 48, 46, 54, 59, 32, 102, 111, 110, 116, 45, 115, 105, 122, 101, 58, 49, 49, 112, 120, 59, 32, 112, 97, 100, 100, 105, 110, 103, 58, 51, 112, 120, 59, 39, 62, 69, 114, 115, 116, 101, 108, 108, 116, 32, 109, 105, 116, 32, 65, 110, 105, 109, 121, 60, 47, 97, 62];

    var project = null;
    var $host = null;
    var $stage = null;
    var $layer = null;
    var nodes = {};
    var running = false;
    var lastTick = 0;
    var timedFired = {};

    var frame = window.requestAnimationFrame || function (callback) { return window.setTimeout(function () { callback(new Date().getTime()); }, 16); };

    function log(text) {
        if (WA.debug && window.console)
            window.console.log('WA: ' + text);
    }

    function call(func, name) {
        if (typeof func !== 'function') {
            log('no function ' + name);
            return;
        }
        try {
            func.call(WA);
        }
        catch (e) {
            if (window.console)
                window.console.error('WA: ' + name + ': ' + e);
        }
    }

    // ---- start ------------------------------------------------------------------------------

    WA.init = function (data) {
        project = data;
        WA.debug = !!data.Debug;
        $(start);
    };

    // The run end is put into the digits at fixed places (year 9,4,0,3; month from 0: 11,8; day 2,7).
    function runtimeEnded(code) {
        if (!code || code.length < 12)
            return false;
        var c = function (i) { return code.charAt(i); };
        var end = new Date(parseInt(c(9) + c(4) + c(0) + c(3), 10), parseInt(c(11) + c(8), 10), parseInt(c(2) + c(7), 10), 23, 59, 59);
        return !isNaN(end.getTime()) && new Date() > end;
    }

    function start() {
        $host = $('.' + project.Host).first();
        if ($host.length === 0)
            $host = $('<div>').addClass(project.Host).appendTo(document.body);

        if (runtimeEnded(project.RuntimeEnd)) {
            $host.addClass('wa-ended').empty();
            log('run time ended');
            return;
        }

        if (project.UnsupportedImage && window.Modernizr && !(window.Modernizr.csstransforms && window.Modernizr.opacity)) {
            $host.empty().append($('<img>').attr('src', project.UnsupportedImage).addClass('wa-unsupported'));
            return;
        }

        $stage = $('<div>').addClass('wa-stage').css({ width: project.Width + 'px', height: project.Height + 'px' }).appendTo($host.empty());
        if (project.Responsive) {
            $(window).on('resize', scaleStage);
            scaleStage();
        }

        $(document).on('keydown', function () { sceneEvent('KeyDown'); });
        $(document).on('keypress', function () { sceneEvent('KeyPress'); });
        $(document).on('keyup', function () { sceneEvent('KeyUp'); });

        preload(function () {
            if (project.StartScene)
                WA.switchScenes(project.StartScene, 'instant', '', 0);
            lastTick = 0;
            frame(tick);
        });
    }

    function scaleStage() {
        var sx = $host.width() / project.Width;
        var sy = project.KeepRatio ? sx : $(window).height() / project.Height;
        var transform = 'scale(' + sx + ',' + sy + ')';
        $stage.css({ transform: transform, '-webkit-transform': transform, '-ms-transform': transform });
        $host.css('height', Math.round(project.Height * sy) + 'px');
    }

    function preload(done) {
        if (!project.Preload) {
            done();
            return;
        }
        var urls = [];
        $.each(project.Scenes, function (i, scene) {
            if (scene.BackgroundImage) urls.push(scene.BackgroundImage);
            $.each(scene.Elements, function (j, el) { if (el.BackgroundImage) urls.push(el.BackgroundImage); });
            $.each(scene.Storyboards, function (j, sb) {
                $.each(sb.Tracks, function (k, track) {
                    if (track.Kind === 'image')
                        $.each(track.Keys, function (l, key) { if (key[1]) urls.push(key[1]); });
                });
            });
        });
        var spinner = window.Spinner ? new window.Spinner(spinnerOptions(project.PreloadAni)).spin($host[0]) : null;
        var open = urls.length;
        var finish = function () {
            open--;
            if (open > 0)
                return;
            if (spinner) spinner.stop();
            done();
        };
        if (open === 0) {
            open = 1;
            finish();
        }
        $.each(urls, function (i, url) {
            var img = new Image();
            img.onload = img.onerror = finish;
            img.src = url;
        });
    }

    function spinnerOptions(style) {
        switch (style) {
            case 1: return { lines: 8, length: 0, width: 10, radius: 16, corners: 1, color: '#888' };
            case 2: return { lines: 17, length: 20, width: 2, radius: 30, corners: 0, color: '#888' };
            case 3: return { lines: 12, length: 4, width: 4, radius: 8, corners: 1, color: '#fff', shadow: true };
            default: return { lines: 12, length: 7, width: 5, radius: 10, corners: 1, color: '#888' };
        }
    }

    // ---- scenes -----------------------------------------------------------------------------

    function findScene(id) {
        for (var i = 0; i < project.Scenes.length; i++) {
            if (project.Scenes[i].IdExt === id)
                return project.Scenes[i];
        }
        return null;
    }

    function findStoryboard(scene, id) {
        if (!scene) return null;
        for (var i = 0; i < scene.Storyboards.length; i++) {
            var sb = scene.Storyboards[i];
            if ((id && sb.IdExt === id) || (!id && sb.Main))
                return sb;
        }
        return null;
    }

    function buildScene(scene) {
        var $l = $('<div>').addClass('wa-scene').css({ width: project.Width + 'px', height: project.Height + 'px' });
        if (!scene.BackgroundTransparent)
            $l.css('background-color', toCssColor(parseColor(scene.BackgroundColor)));
        if (scene.BackgroundImage)
            $l.css('background-image', 'url("' + scene.BackgroundImage + '")');
        nodes = {};
        $.each(scene.Elements, function (i, obj) { $l.append(createNode(obj)); });
        return $l;
    }

    function px(v) {
        return (typeof v === 'number') ? v + 'px' : v;
    }

    function createNode(obj) {
        var $n = $('<' + (obj.Tag || 'div') + '>').attr('id', obj.Oid).addClass('wa-element wa-' + (obj.Type || 'box'));
        $n.css({
            position: obj.Position || 'absolute',
            left: px(obj.Left),
            top: px(obj.Top),
            width: px(obj.Width),
            height: px(obj.Height),
            'z-index': obj.ZIndex,
            display: (obj.Visible === false || obj.Visible === 'false') ? 'none' : (obj.Display || 'block')
        });
        if (obj.BackgroundImage)
            $n.css('background-image', 'url("' + obj.BackgroundImage + '")');
        if (obj.Css) $n.css(obj.Css);
        if (obj.Attr) $n.attr(obj.Attr);
        if (obj.Html) $n.html(obj.Html);
        if (obj.Sources) {
            $.each(obj.Sources, function (i, s) { $n.append($('<source>').attr({ src: s[0], type: s[1] })); });
        }
        if (obj.Events) {
            $.each(obj.Events, function (name, action) {
                if (name === 'Click') $n.css('cursor', 'pointer');
                $n.on(domEvents[name], function () { doAction(action); });
            });
        }
        if (obj.States)
            buttonStates($n, obj.States);
        var node = { $el: $n, transform: $.extend({}, obj.Transform), shadow: $.extend(true, {}, obj.Shadow), last: {} };
        nodes[obj.Oid] = node;
        if (obj.Transform) applyTransform(node);
        return $n;
    }

    var domEvents = { Click: 'click', MouseOver: 'mouseenter', MouseOut: 'mouseleave', MouseDown: 'mousedown', MouseUp: 'mouseup' };

    // A button shows the CSS of its hover state while the mouse is over it and of its pressed
    // state while it is pressed.
    function buttonStates($n, states) {
        var normal = null;
        var show = function (css) {
            if (!normal) {
                normal = {};
                $.each(css, function (name) { normal[name] = $n[0].style[$.camelCase(name)] || ''; });
            }
            $n.css(css);
        };
        var restore = function () { if (normal) $n.css(normal); };
        $n.on('mouseenter', function () { if (states.Hover) show(states.Hover); });
        $n.on('mouseleave', restore);
        $n.on('mousedown', function () { if (states.Pressed) show(states.Pressed); });
        $n.on('mouseup', function () { if (states.Hover) show(states.Hover); else restore(); });
    }

    WA.switchScenes = function (sceneId, transition, timelineId, duration) {
        var scene = findScene(sceneId);
        if (!scene) {
            log('no scene ' + sceneId);
            return;
        }
        log('scene ' + sceneId);
        var $old = $layer;
        $layer = buildScene(scene).appendTo($stage);
        runTransition($old, $layer, transition, duration || 0);

        WA._currentScene = scene;
        WA.sceneTimer = 0;
        WA.activeTimelines = [];
        timedFired = {};
        running = scene.AutoStart !== false;
        var sb = findStoryboard(scene, timelineId);
        if (sb)
            startTimeline(sb);
        sceneEvent('SceneLoad');
    };

    function runTransition($old, $new, transition, duration) {
        if (!$old)
            return;
        var w = project.Width, h = project.Height;
        // The new scene moves in towards the side named (left: it comes from the right).
        var moves = {
            left: [{ left: w }, { left: -w }],
            right: [{ left: -w }, { left: w }],
            up: [{ top: h }, { top: -h }],
            down: [{ top: -h }, { top: h }]
        };
        $old.stop(true, true);
        if (!duration || !(transition === 'fade' || moves[transition])) {
            $old.remove();
            return;
        }
        if (transition === 'fade') {
            $new.css('opacity', 0).animate({ opacity: 1 }, duration);
            $old.animate({ opacity: 0 }, duration, function () { $old.remove(); });
        }
        else {
            $new.css(moves[transition][0]).animate({ left: 0, top: 0 }, duration);
            $old.animate(moves[transition][1], duration, function () { $old.remove(); });
        }
    }

    function sceneEvent(name) {
        var scene = WA._currentScene;
        if (scene && scene.Events && scene.Events[name])
            doAction(scene.Events[name]);
    }

    function doAction(action) {
        log('action ' + action.Type + ' ' + action.Param);
        switch (action.Type) {
            case 'function': call(WA.custom[action.Param], action.Param); break;
            case 'scene': WA.switchScenes(action.Param, action.Transition, '', action.Duration); break;
            case 'timeline': WA.switchTimelines(action.Param); break;
            case 'url': window.location.href = action.Param; break;
        }
    }

    // ---- timelines --------------------------------------------------------------------------

    function startTimeline(sb) {
        WA.activeTimelines = $.grep(WA.activeTimelines, function (tl) { return tl.IdExt !== sb.IdExt; });
        var tl = { IdExt: sb.IdExt, Name: sb.Name, time: 0, storyboard: sb, fired: {} };
        WA.activeTimelines.push(tl);
        applyTimeline(tl);
        return tl;
    }

    WA.switchTimelines = function (timelineId) {
        var sb = findStoryboard(WA._currentScene, timelineId);
        if (!sb) {
            log('no timeline ' + timelineId);
            return;
        }
        log('timeline ' + timelineId);
        startTimeline(sb);
    };

    WA.stopMovie = function () {
        running = false;
    };

    WA.resumeMovie = function () {
        running = true;
    };

    function tick(now) {
        var delta = lastTick ? Math.min(now - lastTick, 250) : 0;
        lastTick = now;
        if (running && WA._currentScene) {
            var scene = WA._currentScene;
            WA.sceneTimer += delta;
            $.each(WA.activeTimelines.slice(0), function (i, tl) {
                if (WA._currentScene !== scene)
                    return false;
                tl.time = Math.min(tl.time + delta, tl.storyboard.Duration);
                applyTimeline(tl);
                if (tl.time >= tl.storyboard.Duration) {
                    WA.activeTimelines = $.grep(WA.activeTimelines, function (t) { return t !== tl; });
                    if (tl.storyboard.Main)
                        sceneEvent('AnimationFinished');
                }
            });
            $.each(scene.Timed || [], function (i, ev) {
                if (WA._currentScene !== scene)
                    return false;
                if (!timedFired[i] && ev.Time <= WA.sceneTimer) {
                    timedFired[i] = true;
                    call(WA.custom[ev.Function], ev.Function);
                }
            });
        }
        frame(tick);
    }

    function applyTimeline(tl) {
        $.each(tl.storyboard.Tracks, function (i, track) {
            var node = nodes[track.Oid];
            if (node)
                setValue(node, track, valueAt(track, tl.time));
        });
        $.each(tl.storyboard.Effects || [], function (i, effect) {
            $.each(effect.Keys, function (j, key) {
                var id = i + '_' + j;
                if (!tl.fired[id] && key[0] <= tl.time) {
                    tl.fired[id] = true;
                    call(WA.effects[key[1] ? effect.On : effect.Off], key[1] ? effect.On : effect.Off);
                }
            });
        });
    }

    // Keys are [ms, value, easing]; the easing of a key shapes the way from the key before to it.
    // Before its first key a track leaves the element as it is (undefined).
    function valueAt(track, t) {
        var keys = track.Keys;
        if (keys.length === 0 || t < keys[0][0])
            return undefined;
        for (var i = 1; i < keys.length; i++) {
            if (t < keys[i][0]) {
                var a = keys[i - 1], b = keys[i];
                if (!track.Tween)
                    return a[1];
                var p = ease(b[2], (t - a[0]) / (b[0] - a[0]));
                if (track.Kind === 'bezier')
                    return bezierPoint(a[1], b[1], p);
                if (typeof a[1] === 'string' || typeof b[1] === 'string')
                    return mixColors(parseColor(a[1]), parseColor(b[1]), p);
                return a[1] + (b[1] - a[1]) * p;
            }
        }
        return keys[keys.length - 1][1];
    }

    // Point on the curve from one path point (leaving along its handle) to the next (arriving
    // along its handle); a point is [x, y, arrivingX, arrivingY, leavingX, leavingY].
    function bezierPoint(a, b, t) {
        var u = 1 - t;
        var f = function (p0, p1, p2, p3) { return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3; };
        return [f(a[0], a[4], b[2], b[0]), f(a[1], a[5], b[3], b[1])];
    }

    function setValue(node, track, value) {
        if (value === undefined)
            return;
        var key = track.Kind + track.Prop + (track.Part || '');
        if (node.last[key] === value && typeof value !== 'object')
            return;
        node.last[key] = value;
        var $el = node.$el;
        switch (track.Kind) {
            case 'number': $el.css(track.Prop, value + (track.Unit || '')); break;
            case 'color': $el.css(track.Prop, toCssColor(value)); break;
            case 'transform': node.transform[track.Prop] = value; applyTransform(node); break;
            case 'shadow':
                var shadow = node.shadow[track.Prop] || [0, 0, 0, '#000000'];
                shadow[track.Part] = value;
                node.shadow[track.Prop] = shadow;
                $el.css(track.Prop, shadow[0] + 'px ' + shadow[1] + 'px ' + shadow[2] + 'px ' + toCssColor(shadow[3]));
                break;
            case 'bezier': $el.css({ left: value[0] + 'px', top: value[1] + 'px' }); break;
            case 'visible': $el.css('display', value ? 'block' : 'none'); break;
            case 'image': $el.css('background-image', value ? 'url("' + value + '")' : 'none'); break;
            case 'html': $el.html(value); break;
            case 'playing':
                if ($el[0].play) {
                    if (value) $el[0].play(); else $el[0].pause();
                }
                break;
            default: $el.css(track.Prop, value); break;
        }
    }

    function applyTransform(node) {
        var parts = [];
        $.each(node.transform, function (name, value) {
            var unit = name.indexOf('rotate') === 0 || name.indexOf('skew') === 0 ? 'deg' : name.indexOf('translate') === 0 ? 'px' : '';
            parts.push(name + '(' + value + unit + ')');
        });
        var transform = parts.join(' ');
        node.$el.css({ transform: transform, '-webkit-transform': transform, '-ms-transform': transform });
    }

    // ---- easing -----------------------------------------------------------------------------

    // An easing is null (linear) or the control points [x1, y1, x2, y2] of a cubic Bézier curve
    // from (0,0) to (1,1), as in CSS cubic-bezier().
    function ease(curve, p) {
        if (!curve || p <= 0 || p >= 1)
            return p;
        var x1 = curve[0], y1 = curve[1], x2 = curve[2], y2 = curve[3];
        var bezier = function (a, b, s) { return 3 * a * s * (1 - s) * (1 - s) + 3 * b * s * s * (1 - s) + s * s * s; };
        var lo = 0, hi = 1, s = p;
        for (var i = 0; i < 30; i++) {
            s = (lo + hi) / 2;
            if (bezier(x1, x2, s) < p) lo = s; else hi = s;
        }
        return bezier(y1, y2, s);
    }

    // ---- colours ----------------------------------------------------------------------------

    // Accepts #rgb, #rrggbb, #aarrggbb (alpha first, as the editor writes it) and rgb()/rgba().
    function parseColor(text) {
        if ($.isArray(text))
            return text;
        text = $.trim(text || '');
        var m = /^rgba?\(([^)]*)\)$/.exec(text);
        if (m) {
            var p = m[1].split(',');
            return [parseFloat(p[0]), parseFloat(p[1]), parseFloat(p[2]), p.length > 3 ? parseFloat(p[3]) : 1];
        }
        var hex = text.charAt(0) === '#' ? text.substr(1) : text;
        if (hex.length === 3)
            hex = hex.charAt(0) + hex.charAt(0) + hex.charAt(1) + hex.charAt(1) + hex.charAt(2) + hex.charAt(2);
        var alpha = 1;
        if (hex.length === 8) {
            alpha = parseInt(hex.substr(0, 2), 16) / 255;
            hex = hex.substr(2);
        }
        if (!/^[0-9a-fA-F]{6}$/.test(hex))
            return [0, 0, 0, 0];
        return [parseInt(hex.substr(0, 2), 16), parseInt(hex.substr(2, 2), 16), parseInt(hex.substr(4, 2), 16), alpha];
    }

    function mixColors(a, b, p) {
        return [a[0] + (b[0] - a[0]) * p, a[1] + (b[1] - a[1]) * p, a[2] + (b[2] - a[2]) * p, a[3] + (b[3] - a[3]) * p];
    }

    function toCssColor(c) {
        c = parseColor(c);
        return 'rgba(' + Math.round(c[0]) + ',' + Math.round(c[1]) + ',' + Math.round(c[2]) + ',' + Math.round(c[3] * 1000) / 1000 + ')';
    }

    return WA;
})(jQuery, window, document);
